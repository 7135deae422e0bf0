namespace Miletec.Core.Primitives;

/// <summary>
/// Makes outside text safe and small enough to print in a log line.
/// </summary>
/// <remarks>
/// A server that logs what a remote control asks it to play lets that asker write straight into its own files: a
/// carriage return renders the line partly over its own prefix, a three-megabyte name buries everything around it.
/// </remarks>
public static class LogText
{
    /// <summary>
    /// The longest text that is printed whole, in characters. Longer text is cut short.
    /// </summary>
    public const int MaxLength = 120;

    /// <summary>
    /// What a log line says when there was nothing at all to say.
    /// </summary>
    public const string Nothing = "(nothing)";

    /// <summary>
    /// The same with its control characters made printable and its length capped.
    /// </summary>
    public static string FromOutside(string text)
    {
        string line = VisibleText.Line(text);
        return line.Length == 0 ? Nothing
            : line.Length <= MaxLength ? line : $"{line[..CutAt(line)]}…";
    }

    private static int CutAt(string text) =>
        // A pair taken apart is a character that never was; one character's room is given back when a pair is where
        // the cut falls.
        char.IsHighSurrogate(text[MaxLength - 1]) ? MaxLength - 1 : MaxLength;
}
