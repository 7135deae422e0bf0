using Miletec.Core.Security;

namespace Miletec.Infrastructure.Storage;

/// <summary>
/// Tells a scratch tree apart from a Library: an existing folder that is
/// not a reparse point, carries the marker file, and neither holds nor
/// lies within the tree the real Library occupies.
/// </summary>
public static class ThrowawayLibrary
{
    /// <summary>
    /// The marker a tree the tool makes carries.
    /// </summary>
    public const string Marker = "miletec-throwaway.marker";

    /// <summary>
    /// The folder's full path, once it qualifies; otherwise <c>null</c>.
    /// <para>A folder whose own entry is a reparse point is disqualified
    /// before anything is read inside, as is one that overlaps the real
    /// Library root in either direction. A path that cannot be resolved
    /// or read also yields <c>null</c>.</para>
    /// </summary>
    public static string? Check(
        string folder,
        string realRoot)
    {
        ArgumentNullException.ThrowIfNull(realRoot, global::Localization.StringTable.GetString102());
        if (!ImportSource.IsReadablePath(folder))
        {
            return null;
        }

        try
        {
            // Trimming the trailing separator lets equal paths compare equal and keeps the prefix
            // test from doubling the separator.
            string result = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            string fullRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(realRoot));
            // Both directions are checked before the disk is touched; the separator Overlaps
            // appends keeps a sibling such as Lib2 from counting as inside Lib.
            if (Overlaps(result, fullRoot) || Overlaps(fullRoot, result)) { return null; }
            DirectoryInfo directoryInfo = new DirectoryInfo(result);
            // The folder's own entry is checked for a reparse point before the marker inside it is
            // looked for.
            if (!directoryInfo.Exists || (directoryInfo.Attributes & FileAttributes.ReparsePoint) != 0 || !File.Exists(Path.Combine(result, Marker))) { return null; }
            return result;
        }
        catch (Exception exception) when (exception is ArgumentException
            or IOException
            or UnauthorizedAccessException
            or NotSupportedException
            or System.Security.SecurityException)
        {
            // Only these exceptions become null; any other propagates.
            return null;
        }
    }

    /// <summary>
    /// Whether <paramref name="folder"/> is <paramref name="realRoot"/>
    /// itself or lies beneath it, ignoring case.
    /// </summary>
    private static bool Overlaps(
        string folder,
        string realRoot) =>
        string.Equals(folder, realRoot, StringComparison.OrdinalIgnoreCase)
            || folder.StartsWith(
                realRoot + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
}
