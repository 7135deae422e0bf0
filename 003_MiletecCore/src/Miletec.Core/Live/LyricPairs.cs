using System.Collections.Generic;
using System.Linq;

namespace Miletec.Core.Live;

/// <summary>Two lines at a time, for the congregation and the projection screens.</summary>
/// <remarks>
/// <para>The slide itself stays whole: a pair is a window over its lines, never a shortened copy.</para>
/// <para>Usage:</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.Lines(text) -> the non-blank lines, trimmed, in order.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.CountIn(text) -> the number of two-line pairs the text yields; zero when it has no lines.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.At(text, pair) -> one pair, the index clamped into range; empty text when there are no lines.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.Clamp(pair, text) -> the index pulled back into range.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.HasNext(text, pair) -> whether another pair follows the given one.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.HasPrevious(text, pair) -> whether a pair precedes the given one.</para>
/// <para>_ = Miletec.Core.Live.LyricPairs.LinesPerPair -> the pair size, two, as a constant.</para>
/// </remarks>
public static class LyricPairs
{
    /// <summary>How many lines make one pair.</summary>
    public const int LinesPerPair = 2;

    /// <summary>The non-blank lines of a slide, trimmed, in the order they were typed.</summary>
    public static IReadOnlyList<string> Lines(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return System.Array.Empty<string>();
        }

        List<string> lines = new List<string>();
        // CRLF is folded first and any remaining lone CR after it, so every line-break style
        // splits. Blank lines are dropped, so they never take a slot in a pair. Example:
        // "a\r\n\r\n b\rc" gives a, b, c.
        lines.AddRange(text.Replace("\r\n", "\n", System.StringComparison.Ordinal).Replace('\r', '\n').Split('\n').Select(static line => line.Trim()).Where(static line => line.Length > 0));

        return lines.AsReadOnly();
    }

    /// <summary>How many pairs the text yields. Zero for a lineless slide.</summary>
    /// <remarks>
    /// A partial pair counts: three lines are two pairs, the second holding a single line.
    /// </remarks>
    public static int CountIn(string? text)
    {
        int lines = LyricPairs.Lines(text).Count;
        if (lines == 0)
        {
            return 0;
        }

        // This is a ceiling division: 3 lines give (2/2)+1 = 2 pairs, 4 give 2, and 5 give 3.
        return ((lines - 1) / LinesPerPair) + 1;
    }

    /// <summary>The pair at the given index, its lines newline-separated, in source order.</summary>
    public static string At(string? text, int pair)
    {
        IReadOnlyList<string> lines = Lines(text);

        if (lines.Count == 0)
        {
            return string.Empty;
        }

        // The clamped index is turned into lines to skip: pair 1 skips 2. Take may yield one line
        // for a trailing partial pair.
        int skip = Clamp(pair, text) * LinesPerPair;

        return string.Join('\n', lines.Skip(skip).Take(LinesPerPair));
    }

    /// <summary>The pair index pulled back into range. Zero for a lineless slide.</summary>
    public static int Clamp(int pair, string? text)
    {
        int pairs = CountIn(text);
        if (pairs == 0)
        {
            return 0;
        }

        // A negative index goes to the first pair, and one past the end goes to the last.
        return System.Math.Clamp(pair, 0, pairs - 1);
    }

    /// <summary>Whether another pair follows the given one.</summary>
    public static bool HasNext(string? text, int pair)
    {
        // The index is used as given, not clamped.
        return pair + 1 < LyricPairs.CountIn(text);
    }

    /// <summary>Whether a pair precedes the given one.</summary>
    public static bool HasPrevious(string? text, int pair)
    {
        // A lineless slide never has a previous pair, whatever index is passed.
        return pair > 0 && CountIn(text) > 0;
    }
}
