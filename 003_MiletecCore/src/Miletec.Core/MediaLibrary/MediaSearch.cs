using System.Text;

namespace Miletec.Core.MediaLibrary;

/// <summary>
/// How the gallery's search box is turned into a pattern: trim, collapse the
/// whitespace runs, ignore case, escape the LIKE wildcards in the typed text,
/// cap the length.
/// </summary>
/// <remarks>
/// <para>
/// Pure rules, so the repository and the gallery cannot drift on what "search
/// this library for this text" means.
/// </para>
/// <para>
/// LIKE's <c>%</c> and <c>_</c> are escaped here rather than left to the store:
/// a pattern the repository receives is already literal, so no caller can forget
/// the one escape that turns the search box into a scan of every name.
/// </para>
/// </remarks>
public static class MediaSearch
{
    /// <summary>The longest search the gallery holds; longer text is cut at
    /// the cap.</summary>
    public const int MaxQueryLength = 64;

    /// <summary>The most rows a search returns, so a one-letter query cannot
    /// page in the whole library.</summary>
    public const int MaxResults = 200;

    /// <summary>
    /// The LIKE escape character the repository declares, so the pattern builder
    /// and the SQL agree on one character.
    /// </summary>
    public const char Escape = '\\';

    /// <summary>
    /// What the operator typed, or <c>null</c> for a blank box — the empty
    /// search, which is how the gallery reads its ordinary, whole library.
    /// </summary>
    /// <remarks>
    /// Control characters become spaces before whitespace collapsing, so a
    /// pasted newline or tab is a space rather than the start of a new search
    /// box no one can see.
    /// </remarks>
    public static string? Normalize(string? typed)
    {
        if (string.IsNullOrWhiteSpace(typed))
        {
            return null;
        }

        var buffer = new StringBuilder(Math.Min(typed.Length, MaxQueryLength));

        foreach (var character in typed)
        {
            buffer.Append(char.IsControl(character) ? ' ' : character);
        }

        // One string, because a two-word search must keep the space that LIKE
        // matches literally: runs of whitespace collapse to one space, and no
        // wildcard is added on the operator's behalf.
        var collapsed = string.Join(' ', buffer.ToString().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

        if (collapsed.Length == 0)
        {
            return null;
        }

        return collapsed.Length <= MaxQueryLength
            ? collapsed
            : collapsed[..MaxQueryLength].TrimEnd();
    }

    /// <summary>
    /// The LIKE pattern for a normalised query: the text with its own wildcards
    /// escaped, wrapped in the two wildcards that make it "contains".
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="normalized"/> is <c>null</c>. The blank search has no
    /// pattern — it is the library's ordinary listing, and the caller names
    /// that on purpose.
    /// </exception>
    public static string LikePattern(string normalized)
    {
        ArgumentNullException.ThrowIfNull(normalized);

        var buffer = new StringBuilder(normalized.Length + 2);
        buffer.Append('%');

        foreach (var character in normalized)
        {
            if (character is '%' or Escape or '_')
            {
                buffer.Append(Escape);
            }

            buffer.Append(character);
        }

        buffer.Append('%');

        return buffer.ToString();
    }

    /// <summary>
    /// Whether a name matches a normalised query — the matcher the in-process
    /// stores answer with, defined once so every store agrees about what a
    /// search means.
    /// </summary>
    /// <remarks>
    /// Ordinal ignore-case. A <c>null</c> query is the blank search, which
    /// matches every name.
    /// </remarks>
    public static bool Matches(string? name, string? normalized)
    {
        if (normalized is null)
        {
            return true;
        }

        return name is not null
            && name.Contains(normalized, StringComparison.OrdinalIgnoreCase);
    }
}
