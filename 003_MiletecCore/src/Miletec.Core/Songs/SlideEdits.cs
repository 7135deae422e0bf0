using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>
/// The rules for editing a song slide by slide - what the words the screen writes come out as, and
/// where a slide should be kept as you write it. Kept out of the screen so they are read, and held,
/// without it - and so what a slide saves is <see cref="Songs.SlideSplitter"/>'s word on the text,
/// never its own.
/// </summary>
/// <remarks>
/// <para>
/// The editor writes back <c>SongSlide.Text</c>, the words the screen slides off. A line that is
/// cut down stops being written here - the room reads <c>Line</c>, and dressing it up would only hide
/// the cut. What is replaced is the words the slide splits into - every one of them, so a slide
/// written over with more words than one screenful holds switches over to several slides rather
/// than arriving as one screen too long to read.
/// </para>
/// <para>
/// Nothing here checks what you meant. Lyrics are nobody's text to correct - a line someone wrote as a scream,
/// another song's words kept inside a lecture, a line kept so it can be said - so whatever comes in is kept and
/// laid out: what the room shows is just what was seen, and a slip goes inside a verse the way it goes into the
/// lyrics ourselves, rather than being taken back out as though it were the prayer by mistake. What is different
/// below is only what the editor <em>does</em> with a slide - writing over it, copying it, taking it away - and
/// none of those is a claim about what is true of the words.
/// </para>
/// </remarks>
public static class SlideEdits
{
    /// <summary>There is nothing left of a slide once it is cleaned - it must hold the words it had.</summary>
    public static readonly Error SlideEmpty = new(
        ka.lg.ak(),
        ka.lg.aL());

    /// <summary>The slide being worked on is not there - the song changed underneath the editor.</summary>
    public static readonly Error SlideMissing = new(
        ka.lg.al(),
        ka.lg.aM());

    /// <summary>A song cannot be left with nothing to sing.</summary>
    public static readonly Error LastSlide = new(
        ka.lg.am(),
        ka.lg.aN());

    /// <summary>The text with the slide replaced by <paramref name="text"/> - or the rule it broke.</summary>
    /// <remarks>
    /// <paramref name="text"/> is written back as the slide portrays it - its line breaks are how the
    /// slide is laid out, and holding to them is what stops the cut-down lines being written as though
    /// they were lyrics. What <c>SlideSplitter</c> would do with it is the one thing that decides
    /// whether there is a slide to save: writing it back only when that left words here - once to make
    /// sure after the check, and once more to build the text this produces - would be the same rule
    /// run over the same words twice, whereas this is one rule and the second run is bound to be what
    /// it found.
    /// </remarks>
    public static Result<string> Replace(IReadOnlyList<SongSlide> slides, int number, string? text)
    {
        // A null list is a caller error and throws. Only a bad slide number or empty text comes
        // back as a failed Result.
        ArgumentNullException.ThrowIfNull(slides);

        // Slide numbers are 1-based. With four slides, 1 to 4 pass, and 0 or 5 give SlideMissing.
        // The edit itself then matches on SongSlide.Number.
        if (number < 1 || number > slides.Count)
        {
            return Result<string>.Failure(SlideMissing);
        }

        // Null becomes empty, and line endings are made plain before anything is split.
        var written = Lines(text);
        // Split decides only whether any slide would survive. What is stored is the written text,
        // so one replaced slide can come back as several once the whole song is split again.
        if (SlideSplitter.Split(written).Count == 0)
        {
            return Result<string>.Failure(SlideEmpty);
        }

        // Every other slide keeps its own Text in its own place. Only the slide whose Number
        // matches is swapped.
        return Result<string>.Success(Whole(slides.Select(slide => slide.Number == number ? written : slide.Text)));
    }

    /// <summary>The text with the slide kept twice, side by side - keeping one written over what works.</summary>
    public static Result<string> Duplicate(IReadOnlyList<SongSlide> slides, int number)
    {
        ArgumentNullException.ThrowIfNull(slides);

        if (number < 1 || number > slides.Count)
        {
            return Result<string>.Failure(SlideMissing);
        }

        // The copy lands directly after the original. AfterDuplicate gives the numbers the later
        // slides move to.
        return Result<string>.Success(Whole(slides.SelectMany(slide => slide.Number == number
            ? new[] { slide.Text, slide.Text }
            : new[] { slide.Text })));
    }

    /// <summary>The text with the slide taken away.</summary>
    public static Result<string> Remove(IReadOnlyList<SongSlide> slides, int number)
    {
        ArgumentNullException.ThrowIfNull(slides);

        if (number < 1 || number > slides.Count)
        {
            return Result<string>.Failure(SlideMissing);
        }

        // This is checked after the range check, so a bad number on a one-slide song is reported
        // as SlideMissing, not LastSlide.
        if (slides.Count == 1)
        {
            return Result<string>.Failure(LastSlide);
        }

        // Whole joins what remains in order. The slides after the removed one move down, as
        // AfterRemove computes.
        return Result<string>.Success(Whole(slides.Where(slide => slide.Number != number).Select(slide => slide.Text)));
    }

    /// <summary>Where a slide goes to when another is copied just before it - one slide later.</summary>
    public static int AfterDuplicate(int number, int duplicated)
        => number > duplicated ? number + 1 : number;

    /// <summary>Where a slide goes to when another is taken away just before it - one slide earlier.</summary>
    public static int AfterRemove(int number, int removed)
        => number > removed ? number - 1 : number;

    /// <summary>How many of the songs slides would be written out as - what is saved.</summary>
    public static int SlidesIn(string? text) => SlideSplitter.Split(Lines(text)).Count;

    /// <summary>
    /// Where a slide goes to when another is written over with <paramref name="parts"/> slides -
    /// itself and it to the later number, the ones after it <paramref name="parts"/> - 1 later.
    /// </summary>
    public static int AfterReplace(int number, int replaced, int parts)
        => number > replaced ? number + Math.Max(parts, 1) - 1 : number;

    /// <summary>
    /// All slides are joined with one separator, and reading the saved text back depends on
    /// SlideSplitter splitting on what this writes.
    /// </summary>
    private static string Whole(IEnumerable<string> slides) => string.Join(ka.lg.aK(), slides);

    /// <summary>
    /// Order matters: the ordinal replacement sees the text before any lone '\r' is turned into
    /// '\n'. Trim then drops leading and trailing blank lines.
    /// </summary>
    private static string Lines(string? text) => (text ?? string.Empty)
        .Replace(ka.lg.w(), ka.lg.X(), StringComparison.Ordinal)
        .Replace('\r', '\n')
        .Trim();
}
