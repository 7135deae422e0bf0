namespace Miletec.Core.Security;

/// <summary>
/// Rules for the paths a picker hands over.
///
/// <see cref="PathGuard"/> keeps names inside one configured directory; the import
/// path has no such enclosure - the user picks files wherever they live.
/// </summary>
public static class ImportSource
{
    /// <summary>What an import must leave free on disk: 1 GiB.</summary>
    public const long DiskHeadroomBytes = 1L * 1024 * 1024 * 1024;

    /// <summary>A picker returns a handful of files at a time; a larger batch is a tight loop, not a gesture.</summary>
    public const int MaxFilesPerPick = 100;

    /// <summary>The longest path accepted, the Windows extended-length limit.</summary>
    public const int MaxPathLength = 32_767;

    /// <summary>
    /// Admits only a drive-absolute path: <c>C:\...</c> or <c>C:/...</c>, nothing else, of bounded
    /// length, with no control characters. The import path has no enclosing root - the user names
    /// any file - but a string that is not a drive-absolute path is refused at this door.
    /// </summary>
    public static bool IsReadablePath(string path)
    {
        // The length cap comes first, so the control-character scan never runs over an unbounded
        // string.
        if (string.IsNullOrWhiteSpace(path) || path.Length > MaxPathLength) return false;
        foreach (char c in path)
        {
            // This also refuses NUL, CR and LF, which could otherwise split or end the path
            // further along.
            if (char.IsControl(c)) return false;
        }
        // UNC, \\?\ and drive-relative C:foo forms all fail here. Only a letter, a colon and a
        // separator pass.
        return path.Length >= 3 && char.IsAsciiLetter(path[0]) && path[1] == ':' && path[2] is '\\' or '/';
    }

    /// <summary>
    /// Whether copying <paramref name="length"/> bytes would leave the disk at least
    /// <see cref="DiskHeadroomBytes"/> of free space. A negative length is refused.
    /// </summary>
    public static bool LeavesHeadroom(long freeBytes, long length) =>
        length >= 0 && freeBytes - length >= DiskHeadroomBytes;
}
