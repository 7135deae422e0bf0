namespace Miletec.Core.Backgrounds;

using System.Globalization;

/// <summary>One background as the UI sees it: its place on the disk, not its bytes.</summary>
/// <param name="Id">Identifier of the item.</param>
/// <param name="CategoryId">Which category the item belongs to.</param>
/// <param name="Name">What the operator typed.</param>
/// <param name="Kind">Image or video.</param>
/// <param name="FileName">Where the file lives inside the image folder.</param>
/// <param name="SizeBytes">The file's length on the disk.</param>
public sealed record BackgroundItem(
    long Id,
    long CategoryId,
    string Name,
    BackgroundKind Kind,
    string FileName,
    long SizeBytes)
{
    /// <summary>The size as the file browser writes it: 12 KB, 3 MB, 1.4 GB.</summary>
    public string SizeLabel => SizeBytes switch
    {
        < 1024 => string.Format(CultureInfo.CurrentCulture, "{0} B", SizeBytes),
        < 1024 * 1024 => string.Format(CultureInfo.CurrentCulture, "{0:0} KB", SizeBytes / 1024.0),
        < 1024L * 1024 * 1024 => string.Format(
            CultureInfo.CurrentCulture,
            "{0:0.#} MB",
            SizeBytes / (1024.0 * 1024)),
        _ => string.Format(
            CultureInfo.CurrentCulture,
            "{0:0.#} GB",
            SizeBytes / (1024.0 * 1024 * 1024)),
    };

    public bool IsVideo => Kind == BackgroundKind.Video;

    public override string ToString() => Name;
}
