namespace Miletec.Core.Output;

/// <summary>The renderer's names for how an <see cref="OutputMedia"/> fits its box.</summary>
public static class OutputFit
{
    /// <summary>Fills the box, cropping what does not fit.</summary>
    public const string Crop = "crop";

    /// <summary>Stretched to the box.</summary>
    public const string Fill = "fill";

    /// <summary>Whole inside the box.</summary>
    public const string Fit = "fit";
}
