namespace Miletec.Core.Settings;

/// <summary>The church's brand pictures: which there are, where each is named in the settings, and the size each looks best at.</summary>
public static class BrandAssets
{
    /// <summary>Every brand picture, the logo first.</summary>
    public static IReadOnlyList<BrandAsset> All { get; } = [BrandAsset.Logo, BrandAsset.Thumbnail];

    /// <summary>The settings key that names the picture's file.</summary>
    public static string Key(BrandAsset asset) => asset switch
    {
        BrandAsset.Logo => "brand.logo",
        BrandAsset.Thumbnail => "brand.thumbnail",
        _ => throw new ArgumentOutOfRangeException(nameof(asset)),
    };

    /// <summary>
    /// The size, in pixels, the picture is shown at: the logo fills an output screen when nothing
    /// else is on it, the thumbnail is a small square.
    /// </summary>
    public static (int Width, int Height) RecommendedSize(BrandAsset asset) => asset switch
    {
        BrandAsset.Logo => (1920, 1080),
        BrandAsset.Thumbnail => (512, 512),
        _ => throw new ArgumentOutOfRangeException(nameof(asset)),
    };
}
