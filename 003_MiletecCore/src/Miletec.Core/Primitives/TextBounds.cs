namespace Miletec.Core.Primitives;

/// <summary>
/// Caps text that a person types before anything keeps it, measured in characters.
/// </summary>
public static class TextBounds
{
    /// <summary>
    /// The longest text a subtitle editor keeps. Each cue crosses the wire on every reading the renderer takes and
    /// the live view wipes per character, so an unbounded one is a denial of service against the person watching;
    /// no subtitle is longer than a few lines, so nothing a person would type is cut.
    /// </summary>
    public const int MaxLiveText = 4000;

    /// <summary>
    /// The text, cut to at most <paramref name="max"/> characters without dividing a surrogate pair.
    /// </summary>
    public static string Cut(string text, int max)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentOutOfRangeException.ThrowIfNegative(max);
        if (text.Length <= max)
        {
            return text;
        }

        // A surrogate pair cut in half leaves a character that is not there, which then travels in the live message
        // and will not survive where it lands. One character is given back when the cut would fall between the two.
        int cut = max;
        if (cut > 0 && char.IsHighSurrogate(text[cut - 1]))
        {
            cut--;
        }

        return text[..cut];
    }
}
