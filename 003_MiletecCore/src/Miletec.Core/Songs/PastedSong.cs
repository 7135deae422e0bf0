using Miletec.Core.Abstractions;
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>
/// A song someone has copied out of a slide, a newsletter or a chat, ready to be saved as a note in
/// just the words they brought. Honestly a value: <see cref="SongSlide"/>'s arrangement.
/// </summary>
public sealed record PastedSong(string Title, string Lyrics);

/// <summary>
/// Reads a pasted song into the two pieces a song is saved as - and says a link is a link rather than
/// worshipping one, so a song is never saved as a pointer that goes dead.
/// </summary>
public static class LyricPaste
{
    /// <summary>The longest paste that is read as a song.</summary>
    private const int MaxSongLength = 100_000;

    /// <summary>The longest first line that is kept whole as a title.</summary>
    private const int MaxTitleLength = 200;

    /// <summary>There was nothing in the clipboard - or nothing but white space.</summary>
    public static readonly Error NothingCopied = new(
        ka.lg.x(),
        ka.lg.Y());

    /// <summary>The paste is longer than any song could be.</summary>
    public static readonly Error TooLong = new(
        ka.lg.y(),
        ka.lg.Z() + MaxSongLength.ToString(ka.lg.z()) + ka.lg.aA());

    /// <summary>The clipboard had a link in it - the words themselves still have to be pasted.</summary>
    public static readonly Error LinkFound = new(
        ka.lg.aa(),
        ka.lg.aB());

    /// <summary>The song as it reads from the clipboard.</summary>
    public static Result<PastedSong> From(IClipboard clipboard)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        // One character over the limit is asked for, so an over-long paste comes back longer than
        // the limit and is refused. Otherwise it would be cut to exactly the limit and accepted.
        return Read(clipboard.ReadText(MaxSongLength + 1));
    }

    /// <summary>The song as it was copied - see <see cref="From"/>.</summary>
    public static Result<PastedSong> Read(string? copied)
    {
        if (string.IsNullOrEmpty(copied))
        {
            return Result<PastedSong>.Failure(NothingCopied);
        }

        // Measured before cleaning, so white space that Clean would drop still counts toward the
        // limit.
        if (copied.Length > MaxSongLength)
        {
            return Result<PastedSong>.Failure(TooLong);
        }

        var lyrics = Clean(copied);
        // A paste of only spaces, tabs or no-break spaces cleans down to nothing.
        if (lyrics.Length == 0)
        {
            return Result<PastedSong>.Failure(NothingCopied);
        }

        // Run on the cleaned text, after line endings and spacing have been settled.
        if (SongLinks.Any(lyrics))
        {
            return Result<PastedSong>.Failure(LinkFound);
        }

        return Result<PastedSong>.Success(Title(lyrics));
    }

    /// <summary>The words with nothing in them that someone would not have typed.</summary>
    private static string Clean(string copied)
    {
        var lines = VisibleText.Lines(NoLineSeparators(copied));

        // A no-break space reads as a plain gap between words, and a tab is how a table runs on, so the song
        // came across as columns. Both are kept as a plain space.
        var kept = new System.Text.StringBuilder(lines.Length);
        var blanks = 0;
        var any = false;

        // Blank lines before the first kept line are counted but never written, because any is
        // still false.
        foreach (var raw in lines.Split('\n'))
        {
            var spaced = new System.Text.StringBuilder(raw.Length);
            foreach (var character in raw)
            {
                spaced.Append(character is '\t' or '\u00A0' ? ' ' : character);
            }

            var line = spaced.ToString().Trim();

            if (line.Length == 0)
            {
                blanks++;
                continue;
            }

            if (any)
            {
                kept.Append('\n');

                // A run of blank lines between two lines is one verse break, however many there were.
                if (blanks > 0) kept.Append('\n');
            }

            kept.Append(line);
            blanks = 0;
            any = true;
        }

        return kept.ToString();
    }

    /// <summary>
    /// What the song is called: the first line - unless a song has succeeded in writing itself
    /// out as just one line, in which case that line is a title too long to save, and the saved
    /// text keeps the whole thing so nothing is lost. That is the everyday way a song from the
    /// internet is copied - a browser reads the lines of a slide as <c>Title — lyrics</c> —
    /// and the first version of this screen read that as a song so long it could not be saved.
    /// </summary>
    private static PastedSong Title(string lyrics)
    {
        var lineEnd = lyrics.IndexOf('\n');
        var whole = lineEnd < 0 ? lyrics : lyrics[..lineEnd];
        // Trimming line feeds drops the verse break between the first line and the rest.
        var rest = lineEnd < 0 ? string.Empty : lyrics[(lineEnd + 1)..].Trim('\n');

        if (whole.Length > MaxTitleLength)
        {
            return new PastedSong(Shortened(whole), lyrics);
        }

        // A one-line song keeps that line as both its title and its words.
        return rest.Length == 0 ? new PastedSong(whole, whole) : new PastedSong(whole, rest);
    }

    /// <summary>The start of a too-long line, cut back to a word rather than mid-word.</summary>
    private static string Shortened(string whole)
    {
        var head = whole[..MaxTitleLength];
        var space = head.LastIndexOf(' ');
        // Cut at the last space only when it falls past character 100. A space at 80 gives a hard
        // cut at 200 characters.
        return space > MaxTitleLength / 2 ? head[..space] : head;
    }

    private static string NoLineSeparators(string text)
        => text.Replace(ka.lg.w(), ka.lg.X(), StringComparison.Ordinal).Replace('\r', '\n');
}
