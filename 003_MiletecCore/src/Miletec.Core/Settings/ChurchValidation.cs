using Miletec.Core.Primitives;

namespace Miletec.Core.Settings;

/// <summary>The rules for the church's name as shown and for its brand pictures.</summary>
public static class ChurchValidation
{
    /// <summary>The longest a church or machine name is shown in a list.</summary>
    public const int MaxShownNameLength = 80;

    /// <summary>The largest brand picture file taken: 5 MB.</summary>
    public const long MaxImageBytes = 5L * 1024 * 1024;

    /// <summary>The longest side of a brand picture, in pixels.</summary>
    public const int MaxImageSide = 8192;

    /// <summary>The most pixels a brand picture holds.</summary>
    public const long MaxImagePixels = 40_000_000;

    /// <summary>The pictures a brand picture may be, lower case with the dot.</summary>
    public static IReadOnlyCollection<string> ImageExtensions { get; } = [".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp"];

    public static readonly Error ImageUnreadable = new("brand.image.unreadable", "Miletec could not read that picture. Check it is not open in another program.");
    public static readonly Error ImageUnsupported = new("brand.image.unsupported", "That kind of picture cannot be used. Use PNG, JPEG, BMP, GIF or WEBP.");
    public static readonly Error ImagePathRefused = new("brand.image.path_refused", "Choose a picture file from this computer.");
    public static readonly Error ImageEmpty = new("brand.image.empty", "That file is empty.");
    public static readonly Error ImageTooLarge = new("brand.image.too_large", $"A brand picture is at most {MaxImageBytes / (1024 * 1024)} MB.");
    public static readonly Error ImageContentMismatch = new("brand.image.content_mismatch", "That file does not hold a picture of the kind its name says.");
    public static readonly Error ImageTooManyPixels = new("brand.image.too_many_pixels", $"A brand picture is at most {MaxImageSide} pixels on a side and {MaxImagePixels / 1_000_000} million pixels in all.");

    /// <summary>Whether a file with this extension may be a brand picture.</summary>
    public static bool IsAcceptedImage(string? extension)
        => extension is not null && ImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);

    /// <summary>A name as a list shows it: one clean line, cut to <see cref="MaxShownNameLength"/>.</summary>
    public static string ShownName(string? name) => TextBounds.Cut(VisibleText.Line(name ?? string.Empty), MaxShownNameLength);
}
