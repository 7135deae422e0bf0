using System.Globalization;
using System.Resources;

namespace Miletec.Core.Resources;

/// <summary>The display labels, over the embedded <c>Miletec.resx</c>.</summary>
internal static class Miletec
{
    private static ResourceManager ResourceManager { get; } = new("Miletec.Core.Resources.Miletec", typeof(Miletec).Assembly);

    /// <summary>"1920x1080": the width and the height.</summary>
    internal static string ResolutionLabelFormat => Get(nameof(ResolutionLabelFormat));

    /// <summary>"Name - 1920x1080 (Primary)": the name and the resolution label.</summary>
    internal static string PrimaryDisplayLabelFormat => Get(nameof(PrimaryDisplayLabelFormat));

    /// <summary>"Name - 1920x1080": the name and the resolution label.</summary>
    internal static string DisplayLabelFormat => Get(nameof(DisplayLabelFormat));

    private static string Get(string name) => ResourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
}
