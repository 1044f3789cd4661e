/*
 * Tests the SyroNo base classes and helpers: change notification, function results, view link
 * parsing, collection extensions, data folder and directory copying, unmanaged memory, and
 * assembly loading. Small nested types act as callers' subclasses: Item for notification and
 * sorting, Function and Result for FunctionBase. The two loading tests read the LoadModule path
 * from metadata on the test assembly and call its Greeter by reflection. They pass only when
 * LoadModuleDependency is found next to that module.
 */
using SyroNo;
using SyroNo.Base;
using System.Reflection;
using System.Runtime.InteropServices;

public class SyroNoTests
{
    class Item : NPCBase
    {
        string? m_Name;
        /// <summary>
        /// Set stores the value and raises PropertyChanged only when the value differs from the
        /// current one.
        /// </summary>
        public string? Name { get => m_Name; set => Set(ref m_Name, value); }
        /// <summary>
        /// Rank is what gets sorted; Tag is an object property, which the sort test expects to be
        /// rejected.
        /// </summary>
        public int Rank { get; set; }
        public object? Tag { get; set; }
    }

    class Result : ResultBase
    {
        public Result() : base(0, "") { }
    }

    class Function : FunctionBase<ParametersBase, Result>
    {
        public Exception? Failure;
        public Function() : base("Count") { }
        /// <summary>
        /// Setting Failure makes DoExecute throw, so Execute's failure path can be checked.
        /// </summary>
        public override Result DoExecute(ParametersBase parameters) => Failure != null ? throw Failure : new Result { Message = "done" };
    }

    /// <summary>
    /// Single throws unless exactly one LoadModulePath entry is present.
    /// </summary>
    static string ModulePath => typeof(SyroNoTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "LoadModulePath").Value!;

    /// <summary>
    /// Calls LoadModule.Greeter.Greet by name; each ! assumes the type, method and result exist.
    /// </summary>
    static string Greet(Assembly module) => (string)module.GetType("LoadModule.Greeter")!.GetMethod("Greet")!.Invoke(null, null)!;

    [Fact]
    public void NPCBaseSetRaisesOnlyOnChange()
    {
        var item = new Item();
        var raised = new List<string?>();
        item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
        // Setting null over null is no change, so the four sets raise twice: once for "a" and once
        // for the return to null.
        item.Name = null;
        item.Name = "a";
        item.Name = "a";
        item.Name = null;
        Assert.Equal(new[] { "Name", "Name" }, raised);
        Assert.Null(item.Name);
    }

    [Fact]
    public void FunctionBaseExecuteReportsSuccessAndFailure()
    {
        var function = new Function();
        Assert.True(function.Execute());
        Assert.Equal("done", function.Result.Message);

        function.Failure = new InvalidOperationException("boom");
        Assert.False(function.Execute());
        Assert.Equal(-1, function.Result.ReturnCode);
        // On failure the result carries return code -1 and a message made of the function name,
        // "failed:" and the exception message.
        Assert.Equal("Count failed: boom", function.Result.Message);
    }

    [Fact]
    public void ViewLinkParseSplitsIdTypeAndArguments()
    {
        var idOnly = ViewLink.Parse("Main");
        Assert.Equal("Main", idOnly.ViewTypeName);
        // Given only an id, the type name falls back to the id and there is no argument.
        Assert.Null(idOnly.Argument);

        Assert.Equal("MainView", ViewLink.Parse("Main,MainView").ViewTypeName);

        var withArguments = ViewLink.Parse("Main,MainView,a,b");
        Assert.Equal("Main", withArguments.ViewId);
        // Only the first two commas split, so "a,b" stays one argument.
        Assert.Equal(new[] { "a,b" }, withArguments.Arguments);

        // An empty id is rejected.
        Assert.Throws<ArgumentException>(() => ViewLink.Parse(",MainView"));
    }

    [Fact]
    public void UnorderedEqualsIgnoresOrderOnly()
    {
        Assert.True(new[] { 1, 2, 3 }.UnorderedEquals(new[] { 3, 1, 2 }));
        Assert.False(new[] { 1, 2 }.UnorderedEquals(new[] { 1, 2, 3 }));
        Assert.False(new[] { 1, 2 }.UnorderedEquals(new[] { 1, 4 }));
        // Two nulls count as equal; null against a list does not.
        Assert.True(((int[]?)null).UnorderedEquals(null));
        Assert.False(new[] { 1 }.UnorderedEquals(null));
    }

    [Fact]
    public void SortByPropertyNameSortsAndRejectsBadProperties()
    {
        var items = new[] { new Item { Rank = 2 }, new Item { Rank = 3 }, new Item { Rank = 1 } };
        Assert.Equal(new[] { 1, 2, 3 }, items.SortByPropertyName("Rank").Select(i => i.Rank));
        Assert.Equal(new[] { 3, 2, 1 }, items.SortByPropertyName("Rank", true).Select(i => i.Rank));
        Assert.Throws<InvalidOperationException>(() => items.SortByPropertyName("Missing"));
        // Both a missing property and Tag throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => items.SortByPropertyName("Tag"));
    }

    [Fact]
    public void FileHelperMakesDataFolderAndCopiesDirectories()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(root, "config"));
        // Points the config folder at the temp tree; GetLocalDataPath is expected to resolve under
        // it and create its folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        try
        {
            string path = FileHelper.GetLocalDataPath("settings.json");
            Assert.StartsWith(Path.Combine(root, "config"), path);
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));

            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "a");
            FileHelper.CopyDirectory(source, Path.Combine(root, "copy"), true);
            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "copy", "sub", "a.txt")));
            Assert.Throws<DirectoryNotFoundException>(() => FileHelper.CopyDirectory(Path.Combine(root, "missing"), Path.Combine(root, "other"), true));
        }
        finally
        {
            // Clearing the variable and deleting the tree undo both changes even when an assert
            // fails.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void UnmanagedMemoryIsWritableAndFreedOnce()
    {
        var memory = new UnmanagedMemoryProvider(16);
        // An 8-byte write at offset 8 fills exactly the last half of the 16-byte block.
        Marshal.WriteInt64(memory.Pointer, 8, 0x0102030405060708);
        Assert.Equal(0x0102030405060708, Marshal.ReadInt64(memory.Pointer, 8));
        memory.Dispose();
        // The second Dispose must neither free the memory again nor throw.
        memory.Dispose();
    }

    [Fact]
    public void AssemblyResolverResolvesTheModulesOwnDependency()
    {
        using var resolver = new AssemblyResolver(ModulePath);
        Assert.Equal("resolved", Greet(resolver.Assembly));
    }

    [Fact]
    public void CustomLoadContextResolvesTheModulesOwnDependency()
    {
        var context = new CustomLoadContext(ModulePath);
        Assert.Equal("resolved", Greet(context.LoadFromAssemblyPath(ModulePath)));
        // Greet pulled LoadModuleDependency into this context, as Assemblies shows.
        Assert.Contains(context.Assemblies, a => a.GetName().Name == "LoadModuleDependency");
    }
}
