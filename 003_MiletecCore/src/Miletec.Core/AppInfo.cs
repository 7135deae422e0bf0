using System.Reflection;

namespace Miletec.Core;

/// <summary>Application identity, read from the assembly rather than duplicated as a literal.</summary>
public static class AppInfo
{
    public const string Name = "Miletec";
    public const string Tagline = "Presentation software for worship";

    /// <summary>The informational version (e.g. 0.36.13), falling back to the assembly version.</summary>
    public static string Version { get; }
        = typeof(AppInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
              ?.InformationalVersion.Split('+')[0]
          ?? typeof(AppInfo).Assembly.GetName().Version?.ToString()
          ?? "unknown";
}
