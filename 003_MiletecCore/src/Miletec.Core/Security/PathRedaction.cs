namespace Miletec.Core.Security;

using System.Text.RegularExpressions;

/// <summary>
/// Makes a filesystem path printable by replacing it with a placeholder.
/// </summary>
public static partial class PathRedaction
{
    /// <summary>
    /// The placeholder has no drive letter, backslash or file: scheme, so redacting an already
    /// redacted text leaves it unchanged.
    /// </summary>
    public const string Placeholder = "<path>";

    /// <summary>
    /// A path starts at <c>file://</c>, a <c>\\?\</c> or <c>\\.\</c> prefix, a UNC <c>\\host</c>,
    /// or a drive letter, and runs until a quote, a line break, or one of <c>&lt; &gt; |</c>.
    /// </summary>
    [GeneratedRegex("""(?:file:/{2,3}|\\\\[?.]\\|\\\\(?=[^\\\s])|\b[A-Za-z]:[\\/])[^'"\r\n<>|]*""", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PathPattern();

    /// <summary>Empty in, empty out - callers use the result in string interpolation and must not see null.</summary>
    public static string Redact(string text) => string.IsNullOrEmpty(text) ? string.Empty : PathPattern().Replace(text, Placeholder);
}
