using System;
using System.Text;

namespace Miletec.Core.Output;

/// <summary>
/// The name a screen's NDI source gets broadcast under, which is how client
/// software — vMix, OBS, a TriCaster — finds Miletec on the network.
///
/// Kept free of Windows so the rules around it can be tested where they are: a
/// name can arrive from anyone on the network, and it must not be able to smuggle
/// anything into a window title or into the log.
/// </summary>
public static class NdiName
{
    /// <summary>
    /// The prefix that makes a source recognisable as Miletec's. Network discovery
    /// is crowded, and sources sort by name, so without it a production setup
    /// scrolls past every source called "Output 2".
    /// </summary>
    public const string Prefix = "Miletec";

    public const string Separator = " - ";

    /// <summary>
    /// The longest source name worth offering. NDI's real limit is well past
    /// this, but a name long enough to scroll through a TriCaster's source list
    /// is a name nobody can pick out.
    /// </summary>
    public const int MaxLength = 96;

    /// <summary>The longest name any screen is offered under.</summary>
    public const int MaxBytes = 128;

    public const string Unnamed = "Screen";

    /// <summary>The source a screen of this name would broadcast under.</summary>
    /// <remarks>
    /// Capped by its bytes as well as its characters, so a name written in
    /// multi-byte letters still fits.
    /// </remarks>
    public static string For(string screenName)
    {
        var body = StripUnsafe(screenName);
        if (body.Length == 0)
            body = Unnamed;

        return Cap(Prefix + Separator + body);
    }

    /// <summary>The longest prefix that fits the byte budget, without breaking a letter.</summary>
    private static string Cap(string value)
    {
        if (value.Length <= MaxLength && Encoding.UTF8.GetByteCount(value) <= MaxBytes)
            return value;

        var builder = new StringBuilder(MaxLength);
        var bytes = 0;
        var characters = System.Globalization.StringInfo.GetTextElementEnumerator(value);
        while (characters.MoveNext())
        {
            var element = characters.GetTextElement();
            var size = Encoding.UTF8.GetByteCount(element);
            if (builder.Length + element.Length > MaxLength || bytes + size > MaxBytes)
                break;

            builder.Append(element);
            bytes += size;
        }
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// All of the control, separator and formatting characters except a space.
    ///
    /// A name is text that arrived from outside — from a broadcast tool, or
    /// eventually off the network — and it ends up in a window title and in the
    /// logs. A name with a line break in it must not be able to forge a log line,
    /// so anything with no business in a name is taken out rather than escaped.
    ///
    /// What is removed rather than an allow-list: there is no saying in advance
    /// which scripts a screen name might be written in, and a list would make
    /// Miletec the one that cannot be renamed into tiếng Việt or кириллица.
    /// </summary>
    internal static string StripUnsafe(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var builder = new StringBuilder(value.Length);
        var pendingSpace = false;
        foreach (var character in value)
        {
            // Category, not a list of ranges, so it holds for every script.
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(character) is
                System.Globalization.UnicodeCategory.LineSeparator
                or System.Globalization.UnicodeCategory.ParagraphSeparator
                or System.Globalization.UnicodeCategory.Control
                or System.Globalization.UnicodeCategory.Format
                or System.Globalization.UnicodeCategory.Surrogate
                or System.Globalization.UnicodeCategory.PrivateUse)
            {
                pendingSpace = builder.Length > 0;
                continue;
            }

            // Tab, newline — any whitespace collapses to a single space, so no
            // runs of spaces can be used to push a suffix out of view.
            if (char.IsWhiteSpace(character))
            {
                pendingSpace = builder.Length > 0;
                continue;
            }

            if (pendingSpace)
            {
                builder.Append(' ');
                pendingSpace = false;
            }
            builder.Append(character);
        }

        return builder.ToString();
    }
}
