namespace TelbeNo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
    internal static partial class ThisAssembly
    {
        /// <summary>Gets the Git commit ID for the last commit to modify this assembly.</summary>
        internal const string GitCommitId = "f0e6182e3ee66d44ed2d6149dd1f6dd34da0666b";
        /// <summary>Gets the UTC date the for the last commit to modify this assembly.</summary>
        internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638749929880000000L, global::System.DateTimeKind.Utc);
        /// <summary>
        /// Matches the "-alpha" prerelease tag carried in AssemblyInformationalVersion.
        /// </summary>
        internal const bool IsPrerelease = true;
        /// <summary>Gets a value indicating whether this release was built in a public context.</summary>
        /// <remarks>
        /// The value is <c>true</c> when building in Azure Pipelines on a branch matching the publicReleaseRefSpec property.
        /// This value is <c>false</c> when the build is considered a private build.
        /// </remarks>
        internal const bool IsPublicRelease = true;

        /// <summary>Gets the version of the assembly in all its forms, as required by four different attributes.</summary>
        internal const string AssemblyFileVersion = "2.3.7.61670";
        /// <summary>
        /// Version 2.3.7, then the prerelease tag, then the first ten hex digits of GitCommitId.
        /// </summary>
        internal const string AssemblyInformationalVersion = "2.3.7-alpha+f0e6182e3e";
        internal const string AssemblyName = "V1400DiscoveryTool";
        internal const string AssemblyTitle = "V1400DiscoveryTool";
        internal const string AssemblyVersion = "2.3.0.0";
        internal const string RootNamespace = "TelbeNo";
        internal const string AssemblyConfiguration = "Release";
    }
}
