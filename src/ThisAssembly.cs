using System;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.3.37.35081")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyVersion = "10.33.0.0";
    internal const string AssemblyFileVersion = "10.33.12.1";
    internal const string AssemblyInformationalVersion = "10.33.12+dc8bb53427";
    internal const string AssemblyName = "XPerfDataExtensions";
    internal const string AssemblyTitle = "XPerfDataExtensions";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "dc8bb53427f274be079f6d5e3052f7642179d893";
    internal static readonly DateTime GitCommitDate = new DateTime(637564516240000000L, DateTimeKind.Utc);
    internal const bool IsPublicRelease = true;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "XPerfDataExtensions";
}
