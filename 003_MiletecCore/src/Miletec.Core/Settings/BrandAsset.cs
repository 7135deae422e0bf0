namespace Miletec.Core.Settings;

/// <summary>A church picture kept for the outputs.</summary>
public enum BrandAsset
{
    Logo,
    Thumbnail,
}
