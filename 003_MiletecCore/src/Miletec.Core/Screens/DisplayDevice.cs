using System.Globalization;

namespace Miletec.Core.Screens;

/// <summary>One monitor, with the geometry a renderer needs below and the label the picker shows above.</summary>
/// <remarks>
/// Kept free of UI types so the data layer and tests can build and read these without a UI host.
/// </remarks>
public sealed record DisplayDevice(
    string Id,
    string Name,
    int Width,
    int Height,
    int Left,
    int Top,
    bool IsPrimary)
{
    /// <summary>"1920x1080".</summary>
    public string ResolutionLabel => string.Format(CultureInfo.CurrentCulture, Resources.Miletec.ResolutionLabelFormat, Width, Height);

    /// <summary>The picker's row text: "Name - 1920x1080", with " (Primary)" on the primary display.</summary>
    public string DisplayLabel => IsPrimary
        ? string.Format(CultureInfo.CurrentCulture, Resources.Miletec.PrimaryDisplayLabelFormat, Name, ResolutionLabel)
        : string.Format(CultureInfo.CurrentCulture, Resources.Miletec.DisplayLabelFormat, Name, ResolutionLabel);

    public override string ToString() => DisplayLabel;
}
