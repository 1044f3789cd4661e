#pragma warning disable
namespace ValroRex;

using System;
using System.Reflection;

/// <summary>Provides programmatic access to the assembly metadata.</summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
internal static class ThisAssembly
{
    /// <summary>Value of "Configuration" property.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>Value of "FileVersion" property.</summary>
    internal const string AssemblyFileVersion = "2.3.7.61670";

    /// <summary>Value of "InformationalVersion" property.</summary>
    internal const string AssemblyInformationalVersion = "2.3.7-alpha+f0e6182e3e";

    /// <summary>Value of "AssemblyName" property.</summary>
    internal const string AssemblyName = "ValroRex";

    /// <summary>Value of "Title" property.</summary>
    internal const string AssemblyTitle = "ValroRex";

    /// <summary>Value of "Version" property.</summary>
    internal const string AssemblyVersion = "2.3.0.0";

    /// <summary>The version of the Git HEAD commit when the project is built.</summary>
    internal const string GitCommitId = "f0e6182e3ee66d44ed2d6149dd1f6dd34da0666b";

    /// <summary>The date that the commit specified by <see cref="GitCommitId"/> was authored, as a string in ISO-8601 format.</summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638749929880000000L, DateTimeKind.Utc);

    /// <summary><c>true</c> if the version carries a prerelease suffix; otherwise <c>false</c>.</summary>
    internal const bool IsPrerelease = true;

    /// <summary><c>true</c> if there were no files in the working directory that were not checked into the Git repo; otherwise <c>false</c>.</summary>
    internal const bool IsPublicRelease = true;

    /// <summary>The default namespace of the project.</summary>
    internal const string RootNamespace = "ValroRex";
}
