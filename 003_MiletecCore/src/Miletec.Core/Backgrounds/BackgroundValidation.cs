namespace Miletec.Core.Backgrounds;

using Miletec.Core.Primitives;

/// <summary>
/// The rules a background has to meet before Miletec will keep it, decided in one place.
/// </summary>
public static class BackgroundValidation
{
    /// <summary>The biggest file Miletec will copy in.</summary>
    public const long MaxFileBytes = 1L << 30;

    public const int MaxNameLength = 60;

    /// <summary>Categories one library may hold.</summary>
    public const int MaxCategories = 100;

    /// <summary>Backgrounds one category may hold.</summary>
    public const int MaxItemsPerCategory = 2000;

    /// <summary>Files one import may take at once.</summary>
    public const int MaxFilesPerImport = 100;

    /// <summary>The biggest side a still image may have.</summary>
    public const int MaxImageSide = 16384;

    /// <summary>The most pixels a still image may hold, width times height.</summary>
    public const long MaxImagePixels = 64_000_000;

    /// <summary>The still images Miletec accepts, lower case with the dot.</summary>
    public static IReadOnlySet<string> ImageExtensions { get; } =
        new HashSet<string>(StringComparer.Ordinal) { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

    /// <summary>The videos Miletec accepts, lower case with the dot.</summary>
    public static IReadOnlySet<string> VideoExtensions { get; } =
        new HashSet<string>(StringComparer.Ordinal) { ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".mkv", ".webm" };

    public static readonly Error NameRequired = new("name_required", "Type a name for the background.");

    public static readonly Error NameTooLong = new(
        "name_too_long",
        $"A background name is at most {MaxNameLength} characters.");

    public static readonly Error NameTaken = new(
        "background_name_taken",
        "A background with that name already exists.");

    public static readonly Error CategoryLimitReached = new(
        "too_many_categories",
        $"A library holds at most {MaxCategories} categories.");

    public static readonly Error ItemLimitReached = new(
        "category_is_full",
        $"A category holds at most {MaxItemsPerCategory} backgrounds.");

    public static readonly Error CategoryMissing = new(
        "category_not_found",
        "The category is gone. Switch to another one and try again.");

    public static readonly Error ItemMissing = new(
        "background_not_found",
        "That background is gone. The list has been refreshed.");

    public static readonly Error PathRefused = new(
        "background_path_refused",
        "Miletec will not take a file name from outside its own folder.");

    public static readonly Error DiskFull = new(
        "storage_unavailable",
        "There is not enough space on the computer to copy the background in.");

    public static readonly Error TooManyFiles = new(
        "too_many_files",
        $"Import at most {MaxFilesPerImport} files at once.");

    public static readonly Error FileUnreadable = new(
        "background_unreadable",
        "Miletec could not read that file. Check it is not open in another program.");

    public static readonly Error FileTooLarge = new(
        "background_too_large",
        $"A background is at most {MaxFileBytes >> 30} GB.");

    public static readonly Error FileEmpty = new(
        "background_is_empty",
        "That file has no contents.");

    public static readonly Error UnsupportedFormat = new(
        "unsupported_background_format",
        "Miletec can only use still images and videos as backgrounds.");

    public static readonly Error ContentMismatch = new(
        "background_content_mismatch",
        "That file's contents do not match its extension. Miletec will not treat it as the image or video format its name claims.");

    public static readonly Error ImageTooManyPixels = new(
        "background_too_large",
        $"A still image is at most {MaxImageSide} pixels on a side and "
        + $"{MaxImagePixels / 1_000_000} million pixels in all.");

    public static readonly Error ImportFailed = new(
        "background_import_failed",
        "Miletec could not copy that file in. Check that the disk is not full and try again.");

    /// <summary>Checks a name the same way every place that takes one does: what the operator sees,
    /// never more, never empty.</summary>
    public static Result<string> CleanName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<string>.Failure(NameRequired);
        }

        string line = VisibleText.Line(name);
        if (line.Length == 0)
        {
            return Result<string>.Failure(NameRequired);
        }

        if (line.Length > MaxNameLength)
        {
            return Result<string>.Failure(NameTooLong);
        }

        return Result<string>.Success(line);
    }

    /// <summary>A readable name for a background taken from a file's name, without its folders,
    /// cut to <see cref="MaxNameLength"/>; "background" when nothing readable is left.</summary>
    public static string CleanFileLabel(string? fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return "background";
        }

        int separator = fileName.LastIndexOfAny(['\\', '/', ':']);
        string name = separator >= 0 ? fileName[(separator + 1)..] : fileName;
        string line = VisibleText.Line(name);
        if (line.Length > MaxNameLength)
        {
            line = line[..MaxNameLength].TrimEnd();
        }

        Result<string> cleaned = CleanName(line);
        return cleaned.IsSuccess ? cleaned.Value : "background";
    }

    /// <summary>Whether a dotted extension names an image or a video Miletec will take.
    /// Null for anything else.</summary>
    public static BackgroundKind? KindForExtension(string? extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return null;
        }

        string value = extension.ToLowerInvariant();
        if (ImageExtensions.Contains(value))
        {
            return BackgroundKind.Image;
        }

        return VideoExtensions.Contains(value) ? BackgroundKind.Video : null;
    }
}
