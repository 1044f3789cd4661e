#pragma warning disable
using System;

/// <summary>
/// Provides programmatic access to the assembly metadata defined in the project file.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
internal static class ThisAssembly
{
    /// <summary>
    /// The version of the assembly as it appears in git. Typically includes the assembly version.
    /// </summary>
    internal const string AssemblyFileVersion = "2.3.7.61670";
    /// <summary>
    /// The build configuration of this assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The informational version of the assembly, including the short git commit id.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.3.7-alpha+f0e6182e3e";
    /// <summary>
    /// The name of the assembly as defined in the project file.
    /// </summary>
    internal const string AssemblyName = "SyroNo";
    /// <summary>
    /// The title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "SyroNo";
    /// <summary>
    /// The version of the assembly as defined in the project file.
    /// </summary>
    internal const string AssemblyVersion = "2.3.0.0";
    /// <summary>
    /// Whether the version in git was denoted a prerelease version.
    /// </summary>
    internal const bool IsPrerelease = true;
    /// <summary>
    /// Whether the version in git was denoted a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// Gets the full git commit hash of the repository at the time of build.
    /// </summary>
    internal const string GitCommitId = "f0e6182e3ee66d44ed2d6149dd1f6dd34da0666b";
    /// <summary>
    /// The UTC date of the git commit of this repo at the time of build.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638749929880000000L, global::System.DateTimeKind.Utc);
    /// <summary>
    /// The name of the assembly denoted as the project's RootNamespace property, or if not available, the project's AssemblyName property.
    /// </summary>
    internal const string RootNamespace = "SyroNo";
}
