using Miletec.Core.Security;

namespace Miletec.Core.Platform;

/// <summary>
/// Deletes files from one of Miletec's own folders. A file that is still in use - a video on
/// screen, a picture another program holds open - cannot go yet: its name is written to the
/// folder's list of pending deletes, and the next start deletes it.
/// </summary>
public static class MediaSafety
{
    /// <summary>The list of files a delete could not remove, one name a line, kept in the folder itself.</summary>
    public const string PendingDeletesFile = "pending-deletes.txt";

    /// <summary>
    /// Deletes the file, which must sit directly in <paramref name="directory"/>. Returns why it
    /// could not, or <c>null</c> when it is gone; a file in use is remembered for the next start.
    /// </summary>
    public static Exception? TryDelete(string directory, string path)
    {
        string name = Path.GetFileName(path);
        string? target = Within(directory, name);
        if (target is null || !string.Equals(target, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
        {
            return new ArgumentException("The file is not in the folder it is deleted from.", nameof(path));
        }

        try
        {
            File.Delete(target);
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            try
            {
                File.AppendAllLines(Path.Combine(directory, PendingDeletesFile), [name]);
            }
            catch (Exception listing) when (listing is IOException or UnauthorizedAccessException)
            {
                // Not remembered: the file stays until it is deleted again.
            }

            return exception;
        }
    }

    /// <summary>
    /// Deletes the files earlier deletes could not remove: how many are gone now, and how many are
    /// still in use and kept on the list for the next start.
    /// </summary>
    public static (int Deleted, int Kept) TryDelete(string directory)
    {
        string list = Path.Combine(directory, PendingDeletesFile);
        string[] names;
        try
        {
            if (!File.Exists(list)) return (0, 0);
            names = File.ReadAllLines(list);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return (0, 0);
        }

        int deleted = 0;
        var kept = new List<string>();
        foreach (string name in names.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (Within(directory, name) is not { } target || !File.Exists(target)) continue;

            try
            {
                File.Delete(target);
                deleted++;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                kept.Add(name);
            }
        }

        try
        {
            if (kept.Count == 0) File.Delete(list);
            else File.WriteAllLines(list, kept);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The list is read again next time; a name whose file is gone is passed over.
        }

        return (deleted, kept.Count);
    }

    private static string? Within(string directory, string name)
    {
        if (name == PendingDeletesFile || !PathGuard.IsPlainFileName(name)) return null;
        var resolved = PathGuard.ResolveFileWithin(directory, name);
        return resolved.IsSuccess ? resolved.Value : null;
    }
}

/// <summary>The checks on a path a picker hands over before a file is read from it.</summary>
public static class MediaPaths
{
    /// <summary>
    /// Whether the path is one <see cref="ImportSource.IsReadablePath"/> admits and names a plain
    /// file that is there - not a folder, a device or a link to somewhere else.
    /// </summary>
    public static bool IsRegularFile(string? path)
    {
        if (path is null || !ImportSource.IsReadablePath(path)) return false;

        try
        {
            var file = new FileInfo(path);
            return file.Exists && (file.Attributes & (FileAttributes.Directory | FileAttributes.Device | FileAttributes.ReparsePoint)) == 0;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }
}
