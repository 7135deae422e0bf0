using System.Globalization;
using System.Runtime;
using System.Text;
using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>
/// Limits and display for the Bible's text: book names, verses and references.
/// </summary>
public static class BibleText
{
    /// <summary>Number of books in a Bible.</summary>
    public const int BookCount = 66;

    /// <summary>Longest single book name accepted.</summary>
    public const int MaxBookNameLength = 64;

    /// <summary>Longest stored list of book names accepted.</summary>
    public const int MaxBookNamesLength = 8844;

    /// <summary>Highest chapter number accepted.</summary>
    public const int MaxChaptersPerBook = 200;

    /// <summary>Highest verse number accepted.</summary>
    public const int MaxVersesPerChapter = 200;

    /// <summary>Longest verse text kept.</summary>
    public const int MaxVerseLength = 2000;

    /// <summary>
    /// Reads a stored list of book names: exactly <see cref="BookCount"/> names, each in
    /// single or double quotes, separated by commas.
    /// </summary>
    /// <remarks>
    /// A name may not contain a quote, must not be empty once cleaned, and may not be longer
    /// than <see cref="MaxBookNameLength"/>.
    /// </remarks>
    public static Result<IReadOnlyList<string>> ParseBookNames(string? stored)
    {
        if (stored is null || stored.Length > MaxBookNamesLength)
        {
            return Result<IReadOnlyList<string>>.Failure(BibleErrors.Unavailable);
        }

        var text = stored.Trim();
        // A single character is both first and last, so a lone quote would count as quoted and
        // text[1..^1] would throw.
        if (text.Length < 2)
        {
            return Result<IReadOnlyList<string>>.Failure(BibleErrors.Unavailable);
        }

        // Single quotes are tried first. Double quotes are tried only when that split fails.
        var names = SplitQuoted(text, '\'') ?? SplitQuoted(text, '"');
        if (names is null)
        {
            return Result<IReadOnlyList<string>>.Failure(BibleErrors.Unavailable);
        }

        var survivors = new List<string>(BookCount);
        foreach (var name in names)
        {
            // The splitter only rejects the quote it split on, so this catches the other kind,
            // e.g. 'Jo"hn'.
            if (name.Contains('\'', StringComparison.Ordinal) || name.Contains('"', StringComparison.Ordinal))
            {
                return Result<IReadOnlyList<string>>.Failure(BibleErrors.Unavailable);
            }

            // No cut here: an overlong name fails below instead of being shortened.
            var cleaned = Clean(name, int.MaxValue);
            if (cleaned.Length == 0 || cleaned.Length > MaxBookNameLength)
            {
                return Result<IReadOnlyList<string>>.Failure(BibleErrors.Unavailable);
            }

            survivors.Add(cleaned);
        }

        return Result<IReadOnlyList<string>>.Success(survivors);
    }

    /// <summary>
    /// Splits the text at each <paramref name="quote"/>, comma, <paramref name="quote"/>;
    /// null unless the outer quotes agree and exactly <see cref="BookCount"/> names result.
    /// </summary>
    private static string[]? SplitQuoted(string text, char quote)
    {
        var quoted = text[0] == quote;
        if (quoted != (text[^1] == quote))
        {
            return null;
        }

        var inner = quoted ? text[1..^1] : text;
        var survivors = new List<string>();
        var start = 0;
        var at = 0;
        while (at < inner.Length)
        {
            if (inner[at] != quote)
            {
                at++;
                continue;
            }

            var end = SkipBlanks(inner, at + 1);
            // Only spaces are skipped. A quote not followed by a comma is a quote inside a name,
            // so the whole list is rejected.
            if (end >= inner.Length || inner[end] != ',')
            {
                return null;
            }

            end = SkipBlanks(inner, end + 1);
            // Stops at the 66th separator, before a 67th name could be started.
            if (end >= inner.Length || inner[end] != quote || survivors.Count == BookCount - 1)
            {
                return null;
            }

            survivors.Add(inner[start..at]);
            // The next name begins just after the opening quote that follows the comma.
            at = start = end + 1;
        }

        // The last name is whatever follows the final separator. Its closing quote was already
        // removed with the outer pair.
        survivors.Add(inner[start..]);

        return survivors.Count == BookCount ? survivors.ToArray() : null;
    }

    private static int SkipBlanks(string text, int at)
    {
        while (at < text.Length && text[at] == ' ')
        {
            at++;
        }

        return at;
    }

    /// <summary>Cleans a verse for display, keeping at most <see cref="MaxVerseLength"/> characters.</summary>
    public static string CleanVerse(string? text) => Clean(text, MaxVerseLength);

    /// <summary>
    /// Collapses whitespace and control characters into single spaces, drops bidirectional
    /// controls, and stops before the text would exceed <paramref name="limit"/>.
    /// </summary>
    private static string Clean(string? text, int limit)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        var builder = new StringBuilder(Math.Min(text.Length, Math.Min(limit, MaxVerseLength)));
        var pendingSpace = false;

        foreach (var character in text)
        {
            if (char.IsWhiteSpace(character) || char.IsControl(character))
            {
                // Leading runs are dropped because the builder is still empty. Trailing runs are
                // never written, since the space only goes in before a later visible character.
                pendingSpace = builder.Length > 0;
            }
            else if (!IsBidirectionalControl(character))
            {
                // The cost counts the pending space too, so the result never exceeds the limit.
                // With limit 5, "abcd" and a pending space before "e" cost 6, so it stops at
                // "abcd".
                var cost = pendingSpace ? 2 : 1;
                if (builder.Length + cost > limit)
                {
                    break;
                }

                if (pendingSpace)
                {
                    builder.Append(' ');
                    pendingSpace = false;
                }

                builder.Append(character);
            }
        }

        // A cut may leave half a surrogate pair at the end.
        if (builder.Length > 0 && char.IsHighSurrogate(builder[^1]))
        {
            builder.Length--;
        }

        return builder.ToString();
    }

    /// <summary>Embeddings, overrides and isolates: U+202A–U+202E and U+2066–U+2069.</summary>
    private static bool IsBidirectionalControl(char character) =>
        character is >= '\u2066' and <= '\u2069' or >= '\u202a' and <= '\u202e';

    /// <summary>"John 3:16".</summary>
    public static string Reference(string bookName, int chapter, int verse) =>
        string.Format(CultureInfo.InvariantCulture, "{0} {1}:{2}", bookName, chapter, verse);

    /// <summary>"John 3:1-16".</summary>
    public static string Reference(string bookName, int chapter, int verse, int nextVerse) =>
        string.Format(CultureInfo.InvariantCulture, "{0} {1}:{2}-{3}", bookName, chapter, verse, nextVerse);

    /// <summary>A verse's text behind its number.</summary>
    public static string Numbered(int number, string text) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", number, text);
}
