using System.Buffers;
using System.Globalization;
using System.Text;

namespace Miletec.Core.Primitives;

/// <summary>
/// Keeps the characters that form a word and drops ones that only make text behave badly once a computer reads it:
/// control characters, marks that make one thing display as another, and noncharacters.
/// </summary>
public static class VisibleText
{
    /// <summary>
    /// Zero-width non-joiner and joiner. They are format characters, but cleaning keeps them and
    /// only ForSearching removes them.
    /// </summary>
    private const char NotJoiner = '\u200C';
    private const char Joiner = '\u200D';

    /// <summary>
    /// The full stops that become a plain dot when text is read for searching.
    /// </summary>
    private static readonly SearchValues<char> fullStops = SearchValues.Create(['。', '｡']);

    /// <summary>
    /// The text on a single line: cleaned, with each run of whitespace and each line break written as one space.
    /// </summary>
    public static string Line(string text)
    {
        // Null, empty or all-whitespace text gives an empty line.
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // A run of whitespace made of a tab and two spaces is written as one space.
        string clean = Filtered(text, ' ');
        // A null separator splits on any whitespace. Removing empty entries folds a run into one
        // break and also trims both ends.
        return string.Join(' ', clean.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    /// <summary>
    /// The text cleaned, keeping its line breaks.
    /// </summary>
    public static string Lines(string text) =>
        string.IsNullOrEmpty(text) ? string.Empty : Filtered(text, '\n');

    /// <summary>
    /// A normalised reading of the text, for something that is kept and searched rather than rendered.
    /// </summary>
    public static string ForSearching(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        // Joiners change how a word is drawn, not what it says.
        string normalised = Normalised(Filtered(text, '\n').Replace(NotJoiner.ToString(), string.Empty, StringComparison.Ordinal)
            .Replace(Joiner.ToString(), string.Empty, StringComparison.Ordinal), NormalizationForm.FormKC);
        // Most text holds no such stop and is returned without being copied into a builder.
        if (normalised.AsSpan().IndexOfAny(fullStops) < 0)
        {
            return normalised;
        }

        var shown = new StringBuilder(normalised);
        for (int i = 0; i < shown.Length; i++)
        {
            if (fullStops.Contains(shown[i]))
            {
                shown[i] = '.';
            }
        }

        return shown.ToString();
    }

    private static string Filtered(string text, char onItsOwn)
    {
        var clean = new StringBuilder(text.Length);
        ReadOnlySpan<char> rest = text.AsSpan();
        while (!rest.IsEmpty)
        {
            // On bad input taken is still at least one, so the loop always moves forward.
            OperationStatus status = Rune.DecodeFromUtf16(rest, out Rune letter, out int taken);
            ReadOnlySpan<char> piece = rest[..taken];
            rest = rest[taken..];
            // What does not decode is half of a character that never arrived whole, and is dropped.
            if (status != OperationStatus.Done)
            {
                continue;
            }

            // These cases come before the category test below, which would otherwise drop them:
            // line breaks, tabs and U+0085 are control characters, and the joiners are format
            // characters.
            switch (letter.Value)
            {
                case '\n' or '\r':
                    // On a single line a break becomes a space. Otherwise it is kept as written,
                    // so a CR LF pair stays two characters.
                    clean.Append(onItsOwn == ' ' ? ' ' : (char)letter.Value);
                    continue;
                case '\t':
                    clean.Append(' ');
                    continue;
                case '\u0085' or '\u2028' or '\u2029':
                    // Other line and paragraph separators end a line too.
                    clean.Append(onItsOwn);
                    continue;
                case NotJoiner or Joiner:
                    // Format characters, but a person writes these deliberately.
                    clean.Append((char)letter.Value);
                    continue;
            }

            // Control and format characters, bidirectional marks among them, are dropped.
            if (Rune.GetUnicodeCategory(letter) is UnicodeCategory.Control or UnicodeCategory.Format)
            {
                continue;
            }

            if (Discouraged(letter.Value))
            {
                continue;
            }

            // Kept exactly: it is what the person wrote.
            clean.Append(piece);
        }

        // Composes what was kept, so a letter followed by a combining accent becomes one
        // character, e.g. e plus U+0301 becomes é.
        return Normalised(clean.ToString(), NormalizationForm.FormC);
    }

    private static bool Discouraged(int value) =>
        // Unicode's noncharacters: U+FDD0 to U+FDEF and the last two code points of every plane.
        value is >= 0xFDD0 and <= 0xFDEF || (value & 0xFFFE) == 0xFFFE;

    // Normalisation is not guaranteed to succeed on text that is not already normalised, and what is typed is never
    // going to be; text that cannot be normalised is kept rather than lost.
    private static string Normalised(string text, NormalizationForm form)
    {
        try
        {
            // Checking first avoids building a new string when the text is already in that form.
            return text.IsNormalized(form) ? text : text.Normalize(form);
        }
        catch (ArgumentException)
        {
            return text;
        }
    }
}
