namespace Miletec.Core.Security;

using Primitives;

using System.Buffers;
using System.IO;

/// <summary>
/// Resolves relative paths and plain file names inside an explicit root, refusing
/// anything that would escape it.
/// </summary>
public static partial class PathGuard
{
    public static readonly Error EmptyPath = new("security.empty_path", "A path is required.");
    public static readonly Error RootedPath = new("security.rooted_path", "The path must be relative to its configured root.");
    public static readonly Error InvalidCharacters = new("security.invalid_path_characters", "The path contains reserved Windows file name characters.");
    public static readonly Error TooLong = new("security.path_too_long", "The path is too long.");
    public static readonly Error EscapesRoot = new("security.escapes_root", "The path must remain inside the configured root.");

    private static readonly SearchValues<char> InvalidPathSet = SearchValues.Create(
            (new string(Path.GetInvalidPathChars()).AsSpan()));

    // Path.GetInvalidFileNameChars includes path separators, so a leaf name can
    // never name a hierarchy level.
    private static readonly SearchValues<char> InvalidFileNameSet = SearchValues.Create(
            (new string(Path.GetInvalidFileNameChars()).AsSpan()));

    /// <summary>The longest relative path accepted.</summary>
    public const int MaxRelativeLength = 1000;

    /// <summary>The longest leaf name accepted, the NTFS limit for one path component.</summary>
    public const int MaxFileNameLength = 255;

    /// <summary>
    /// Resolves <paramref name="relativePath"/> below <paramref name="rootDirectory"/>.
    /// </summary>
    public static Result<string> ResolveWithin(string rootDirectory, string relativePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(rootDirectory);
        if (!Path.IsPathRooted(rootDirectory))
            throw new ArgumentException("A configured root directory must be rooted.", nameof(rootDirectory));
        if (string.IsNullOrWhiteSpace(relativePath)) return Result<string>.Failure(EmptyPath);
        if (relativePath.Length > MaxRelativeLength) return Result<string>.Failure(TooLong);
        // A colon is refused even when the path is not rooted. That covers drive-relative C:foo
        // and name:stream forms.
        if (Path.IsPathRooted(relativePath) || relativePath.Contains(':', StringComparison.Ordinal))
            return Result<string>.Failure(RootedPath);
        if (relativePath.AsSpan().ContainsAny(InvalidPathSet))
            return Result<string>.Failure(InvalidCharacters);

        // The trailing separator is trimmed so the prefix built below never doubles it.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootDirectory));
        string target;
        try
        {
            // GetFullPath collapses any .. segments before the prefix check, so a traversal is
            // judged by where it lands.
            target = Path.GetFullPath(Path.Combine(root, relativePath));
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return Result<string>.Failure(InvalidCharacters);
        }

        // The separator stops a sibling such as root2 from matching root. It also means the root
        // itself, as in "." or "a/..", is refused. The comparison ignores case, as Windows paths
        // do.
        string rootWithSeparator = root + Path.DirectorySeparatorChar;
        if (!target.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            return Result<string>.Failure(EscapesRoot);

        return Result<string>.Success(target);
    }

    /// <summary>
    /// Checks for reserved characters, length, empty/whitespace-only, and every
    /// Win32 device/reserved name - CON, PRN, AUX, NUL, COM1-9, LPT1-9 - with any
    /// extension after the first dot (CON.anything names the device too).
    /// </summary>
    /// <param name="name">The candidate file name, without any directory component.</param>
    public static bool IsPlainFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.Length > MaxFileNameLength) return false;
        if (name.AsSpan().ContainsAny(InvalidFileNameSet)) return false;
        //  Win32 strips a leading space and a trailing space or dot before it opens the
        //  name, so "CON ." would still resolve to CON; such names are refused outright.
        if (name.Contains(PrefixSeparator, StringComparison.Ordinal)) return false;
        // name[0] is in range because a whitespace-only or empty name was already refused above.
        if (name[0] == ' ' || name[^1] is ' ' or '.') return false;
        return !IsDeviceName(name);
    }

    /// <summary>
    /// True when <paramref name="name"/>'s device part - everything before the first
    /// dot - is CON, PRN, AUX, NUL, COM1-9 or LPT1-9, case-insensitively. Public
    /// rather than private so tests can pin the exact definition without
    /// duplicating the list.
    /// </summary>
    public static bool IsDeviceName(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        int dot = name.IndexOf('.', StringComparison.Ordinal);
        // Trailing spaces are cut from the stem, so "CON .txt" still counts as CON.
        var stem = (dot < 0 ? name : name[..dot]).TrimEnd(' ').ToUpperInvariant();
        if (stem is "CON" or "PRN" or "AUX" or "NUL" or "CONIN$" or "CONOUT$") return true;
        return stem.Length == 4 &&
            (stem.StartsWith("COM", StringComparison.Ordinal) || stem.StartsWith("LPT", StringComparison.Ordinal)) &&
            (char.IsAsciiDigit(stem[3]) || stem[3] is '\u00b2' or '\u00b3' or '\u00b9');  //  ¹ ² ³ are reserved too
    }

    /// <summary>
    /// Guards a candidate file *name* rather than a path relative to
    /// <paramref name="directory"/>: the name gets combined with a root directory
    /// there, so the existing directory-traversal check still applies unchanged.
    /// </summary>
    public static Result<string> ResolveFileWithin(string directory, string fileName)
    {
        // Every reason IsPlainFileName refuses a name, including length or a device name, is
        // reported as InvalidCharacters.
        if (!IsPlainFileName(fileName)) return Result<string>.Failure(InvalidCharacters);
        return ResolveWithin(directory, fileName);
    }
}
