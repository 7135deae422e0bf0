namespace Miletec.Core.Backgrounds;

/// <summary>How a picture fits its box. Stored by name.</summary>
public enum BackgroundFit
{
    /// <summary>Fills the box, cropping what does not fit.</summary>
    Crop,

    /// <summary>Stretched to the box.</summary>
    Fill,

    /// <summary>Whole inside the box.</summary>
    Fit,
}
