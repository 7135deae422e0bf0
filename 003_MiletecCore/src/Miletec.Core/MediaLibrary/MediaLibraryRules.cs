using System.Globalization;
using Miletec.Core.Primitives;
using Miletec.Core.Security;

namespace Miletec.Core.MediaLibrary;

/// <summary>
/// The limits that keep the gallery simple and the disk honest.
/// </summary>
/// <remarks>
/// <para>
/// Every cap lives here, once, so no two callers can drift on how large a file
/// may be or how many pixels an image may declare.
/// </para>
/// <para>
/// The pixel cap is the one the byte cap cannot replace: a small file can declare
/// an image whose decoded size runs to gigabytes, so the declared dimensions are
/// checked on their own.
/// </para>
/// </remarks>
public static class MediaLibraryRules
{
    /// <summary>Largest picture a slide can carry, in bytes — far above any real
    /// capture, well short of an abuse.</summary>
    public const long MaxImageBytes = 15L * 1024 * 1024;

    /// <summary>Longest clip a slide can carry, in bytes. A few minutes of
    /// capture runs into the billions of bytes; this is enormous headroom.</summary>
    public const long MaxVideoBytes = 30L * 1024 * 1024 * 1024;

    /// <summary>Longest song a slide can carry, in bytes — a lecture, a
    /// recording, an album rip.</summary>
    public const long MaxAudioBytes = 500L * 1024 * 1024;

    /// <summary>Bytes the destination volume must still have free once an
    /// import has been counted. Never let a collection library fill the disk it
    /// is stored on.</summary>
    public const long DiskHeadroomBytes = 1024L * 1024 * 1024;

    /// <summary>The longest picture name, in characters after line cleaning.</summary>
    public const int MaxNameLength = 80;

    /// <summary>Most categories one operator keeps.</summary>
    public const int MaxCategories = 200;

    /// <summary>Most items one category holds.</summary>
    public const int MaxItemsPerCategory = 5_000;

    /// <summary>Most files a single import accepts, so a misclick on a folder of
    /// ten thousand photos stops at the gate rather than hashing its way down.</summary>
    public const int MaxFilesPerImport = 100;

    /// <summary>
    /// The longest path the import is willing to open, in characters.
    /// </summary>
    public const int MaxPathLength = 32_767;

    /// <summary>The longest side an image may declare, in pixels.</summary>
    public const int MaxImageSide = 16_384;

    /// <summary>Most pixels an image may declare in total — the ceiling that
    /// stops a few hundred bytes standing for gigabytes of memory.</summary>
    public const long MaxImagePixels = 64_000_000;

    private static readonly IReadOnlySet<string> s_imageExtensions = new HashSet<string>(StringComparer.Ordinal)
    {
        ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".webp",
    };

    private static readonly IReadOnlySet<string> s_videoExtensions = new HashSet<string>(StringComparer.Ordinal)
    {
        ".avi", ".m4v", ".mkv", ".mov", ".mp4", ".webm", ".wmv",
    };

    private static readonly IReadOnlySet<string> s_audioExtensions = new HashSet<string>(StringComparer.Ordinal)
    {
        ".mp3",
    };

    /// <summary>Every image extension a picture may wear.</summary>
    public static IReadOnlySet<string> ImageExtensions => s_imageExtensions;

    /// <summary>Every video extension an item may wear.</summary>
    public static IReadOnlySet<string> VideoExtensions => s_videoExtensions;

    /// <summary>Every audio extension an item may wear.</summary>
    public static IReadOnlySet<string> AudioExtensions => s_audioExtensions;

    /// <summary>
    /// Which medium an extension belongs to, or <c>null</c> when it is not one
    /// the library will hold at all.
    /// </summary>
    public static MediaKind? KindForExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return null;
        }

        var key = extension.ToLowerInvariant();

        if (s_imageExtensions.Contains(key))
        {
            return MediaKind.Image;
        }

        if (s_videoExtensions.Contains(key))
        {
            return MediaKind.Video;
        }

        // The last set checked: an extension never lands in two sets, so the
        // order cannot change which medium it names.
        return s_audioExtensions.Contains(key) ? MediaKind.Audio : null;
    }

    /// <summary>
    /// The most bytes a file of this medium may claim, before it is opened.
    /// </summary>
    public static long MaxBytesFor(MediaKind kind) => kind switch
    {
        MediaKind.Image => MaxImageBytes,
        MediaKind.Video => MaxVideoBytes,
        MediaKind.Audio => MaxAudioBytes,
        _ => 0,
    };

    /// <summary>The refusal that names the right ceiling for the medium —
    /// one error per cap.</summary>
    public static Error TooLargeFor(MediaKind kind) => kind switch
    {
        MediaKind.Image => ImageTooLarge,
        MediaKind.Video => VideoTooLarge,
        _ => AudioTooLarge,
    };

    /// <summary>
    /// Whether a picked path names a file the import may open.
    /// </summary>
    /// <param name="path">The path, straight from the dialog.</param>
    /// <returns>
    /// The answer of the shared import-source gate, so every entry point asks
    /// the same question.
    /// </returns>
    public static bool IsReadablePath(string? path) => ImportSource.IsReadablePath(path);

    /// <summary>Cleans a typed category name to one line within the cap.</summary>
    public static Result<string> CleanName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<string>.Failure(NameRequired);
        }

        var line = VisibleText.Line(name);

        if (line.Length == 0)
        {
            return Result<string>.Failure(NameRequired);
        }

        return line.Length <= MaxNameLength
            ? Result<string>.Success(line)
            : Result<string>.Failure(NameTooLong);
    }

    /// <summary>
    /// A readable name for a file on disk — its name without the folders, with
    /// the extension kept as the operator gave it.
    /// </summary>
    public static string CleanFileLabel(string? fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return "image";
        }

        var separator = fileName.LastIndexOfAny(['\\', '/', ':']);
        var name = separator >= 0 ? fileName[(separator + 1)..] : fileName;

        if (name.Length > MaxNameLength)
        {
            name = name[..MaxNameLength];
        }

        var cleaned = CleanName(name);

        return cleaned.IsSuccess ? cleaned.Value : "image";
    }

    /// <summary>A compact size for the picker: bytes until a kilobyte, then KB,
    /// then MB, then GB.</summary>
    public static string SizeLabel(long bytes)
    {
        if (bytes < 1024)
        {
            return string.Create(CultureInfo.InvariantCulture, $"{Math.Max(bytes, 0)} B");
        }

        if (bytes < 1L << 20)
        {
            return string.Create(CultureInfo.InvariantCulture, $"{bytes / 1024.0:F1} KB");
        }

        if (bytes < DiskHeadroomBytes)
        {
            return string.Create(CultureInfo.InvariantCulture, $"{bytes / (1024.0 * 1024):F1} MB");
        }

        return string.Create(CultureInfo.InvariantCulture, $"{bytes / (1024.0 * 1024 * 1024):F1} GB");
    }

    /// <summary>How the library writes a moment into its tables: round-trip, read back with
    /// <see cref="DateTimeStyles.RoundtripKind"/>.</summary>
    public const string StoredTimeFormat = "O";

    /// <summary>The code of a write to the library that failed.</summary>
    public const string StoreFailedCode = "media.store.failed";

    /// <summary>What a failed write says when there is no translation of it.</summary>
    public const string StoreFailedDefault = "Miletec could not save that to the media library. Check that the disk is not full and try again.";

    /// <summary>The code of a read of the library that failed.</summary>
    public const string ReadFailedCode = "media.read.failed";

    /// <summary>What a failed read says when there is no translation of it.</summary>
    public const string ReadFailedDefault = "Miletec could not read the media library. Try again.";

    /// <summary>A category name no operator typed.</summary>
    public static readonly Error NameRequired = new("media.name.required", "Give this category a name.");

    /// <summary>A name past the cap.</summary>
    public static readonly Error NameTooLong = new(
        "media.name.too_long",
        $"Keep the name under {MaxNameLength} characters.");

    /// <summary>A name another category already holds.</summary>
    public static readonly Error NameTaken = new(
        "media.name.taken",
        "A category already wears that name.");

    /// <summary>The library already holds its limit of categories.</summary>
    public static readonly Error CategoryLimitReached = new(
        "media.category.limit_reached",
        $"The library already holds {MaxCategories} groups — that is plenty. Delete one to make room.");

    /// <summary>A category already holds its limit of items.</summary>
    public static readonly Error ItemLimitReached = new(
        "media.category.items_limit_reached",
        $"A board already holds {MaxItemsPerCategory} pictures — that is plenty. Split the rest into another board.");

    /// <summary>Naming a category the library does not hold.</summary>
    public static readonly Error CategoryMissing = new(
        "media.category.missing",
        "That board is not in the library any more.");

    /// <summary>Naming an item the library does not hold.</summary>
    public static readonly Error ItemMissing = new(
        "media.item.missing",
        "That picture is not in the library any more.");

    /// <summary>An import pointed at a path the library will not read from.</summary>
    public static readonly Error PathRefused = new(
        "media.import.path_refused",
        "Choose a picture file from this computer.");

    /// <summary>Opening the file was refused — locked, gone, or unreadable.</summary>
    public static readonly Error FileUnreadable = new(
        "media.file.unreadable",
        "That file could not be read.");

    /// <summary>A zero-byte file claimed to be a picture.</summary>
    public static readonly Error FileEmpty = new(
        "media.file.empty",
        "That file is empty.");

    /// <summary>An image too large to show as a slide, naming the real cap.</summary>
    public static readonly Error ImageTooLarge = new(
        "media.file.too_large",
        $"Pictures must be {MaxImageBytes / (1024 * 1024)} MB or smaller.");

    /// <summary>A video too large to show as a slide, naming the real cap.</summary>
    public static readonly Error VideoTooLarge = new(
        "media.file.video_too_large",
        $"Videos must be {MaxVideoBytes / (1024 * 1024 * 1024)} GB or smaller.");

    /// <summary>A song too large to set as background music, naming the
    /// real cap.</summary>
    public static readonly Error AudioTooLarge = new(
        "media.file.audio_too_large",
        $"Songs must be {MaxAudioBytes / (1024 * 1024)} MB or smaller.");

    /// <summary>A file type the library will not hold.</summary>
    public static readonly Error UnsupportedFormat = new(
        "media.file.unsupported",
        "That kind of picture cannot be shown. Use BMP, GIF, JPEG, PNG, or WEBP.");

    /// <summary>A file whose extension lies about what it holds.</summary>
    public static readonly Error ContentMismatch = new(
        "media.file.content_mismatch",
        "That file does not hold an image of its kind.");

    /// <summary>
    /// A picture whose declared dimensions exceed the pixel ceiling — the
    /// compression-bomb guard, which the byte cap cannot stand in for.
    /// </summary>
    public static readonly Error ImageTooManyPixels = new(
        "media.file.too_many_pixels",
        "That picture is larger than Miletec will ever need. Images up to " +
        MaxImageSide + " pixels a side and " + (MaxImagePixels / 1_000_000) + " megapixels are plenty.");

    /// <summary>Too little room on the volume for the file.</summary>
    public static readonly Error DiskFull = new(
        "media.import.disk_full",
        $"There is not enough room on that drive — Miletec keeps {DiskHeadroomBytes / (1024 * 1024 * 1024)} GB free.");

    /// <summary>More files than one import will carry.</summary>
    public static readonly Error TooManyFiles = new(
        "media.import.too_many_files",
        $"Import at most {MaxFilesPerImport} pictures at a time.");

    /// <summary>A failure the operator should know and we could not resolve.</summary>
    public static readonly Error ImportFailed = new(
        "media.import.failed",
        "Could not add that picture.");
}
