namespace Miletec.Core.Workspace;

/// <summary>
/// The glyph of a <see cref="WorkspaceSection"/> or <see cref="WorkspaceOverlay"/>: an SF Symbols
/// codepoint, carried as one character in the Unicode Private Use Area.
/// </summary>
/// <remarks>
/// A glyph is checked at construction: empty is allowed, and anything other than exactly one
/// Private Use Area character is refused immediately.
/// </remarks>
public static class WorkspaceGlyph
{
    /// <summary>The low end of the Unicode Private Use Area.</summary>
    private const char PrivateUseStart = '\uE000';

    /// <summary>The high end of the Unicode Private Use Area.</summary>
    private const char PrivateUseEnd = '\uF8FF';

    /// <summary>
    /// Whether <paramref name="glyph"/> is acceptable: null or empty, or exactly one character in
    /// the Unicode Private Use Area.
    /// </summary>
    public static bool IsAcceptable(string? glyph) =>
        string.IsNullOrEmpty(glyph) || (glyph.Length == 1 && glyph[0] is >= PrivateUseStart and <= PrivateUseEnd);

    /// <summary>
    /// Validates then returns a glyph, so an invalid one fails at construction. Null normalises to
    /// <see cref="string.Empty"/>.
    /// </summary>
    /// <exception cref="ArgumentException">The glyph is neither empty nor exactly one Private Use
    /// Area codepoint.</exception>
    public static string Checked(
        string? glyph, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(glyph))] string parameterName = "") =>
        IsAcceptable(glyph)
            ? glyph ?? string.Empty
            : throw new ArgumentException(
                "A workspace glyph is a single SF Symbols codepoint in the Private Use Area — the host resolves it against the platform symbol font, and anything else renders as a missing-glyph box.",
                parameterName);
}
