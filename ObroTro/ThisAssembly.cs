[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>Gets the fully name of the configuration used for this build, or an empty string if unavailable.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>Gets the file version for this build, or an empty string if unavailable..</summary>
    internal const string AssemblyFileVersion = "2.3.7.61670";

    /// <summary>Gets the informational version of the product, or an empty string if unavailable.</summary>
    internal const string AssemblyInformationalVersion = "2.3.7-alpha+f0e6182e3e";

    /// <summary>Gets the fully qualified name of the assembly, or an empty string if unavailable..</summary>
    internal const string AssemblyName = "ObroTro";

    /// <summary>Gets the title of the product, or an empty string if unavailable.</summary>
    internal const string AssemblyTitle = "ObroTro";

    /// <summary>Gets the assembly version for this build.</summary>
    internal const string AssemblyVersion = "2.3.0.0";

    /// <summary>The repo source revision for this build, or blank if unavailable.</summary>
    internal const string GitCommitId = "f0e6182e3ee66d44ed2d6149dd1f6dd34da0666b";

    /// <summary>Gets a value indicating whether this is a prerelease build, or <see langword="false"/> if unavailable.</summary>
    internal const bool IsPrerelease = true;

    /// <summary>Gets a value indicating whether this is a public build, or <see langword="false"/> if unavailable.</summary>
    internal const bool IsPublicRelease = true;

    /// <summary>Gets the root namespace of the assembly, or an empty string if unavailable.</summary>
    internal const string RootNamespace = "ObroTro";

    /// <summary>The repo source revision date for this build, or the build date if unavailable.</summary>
    internal static readonly System.DateTime GitCommitDate = new(638749929880000000L, System.DateTimeKind.Utc);
}
