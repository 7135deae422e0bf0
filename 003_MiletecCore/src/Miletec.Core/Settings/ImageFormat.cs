namespace Miletec.Core.Settings;

/// <summary>What an image file's header says it is.</summary>
public enum ImageFormat
{
    Unknown,
    Png,
    Jpeg,
    Bmp,
    Gif,
    WebP,
}
