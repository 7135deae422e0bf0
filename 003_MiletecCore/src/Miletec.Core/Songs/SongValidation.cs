using System.Globalization;
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>
/// The rules a song is saved by: the limits of each field, the codes of what breaks them, and the
/// draft the form's strings become. The words for the codes live with the screens.
/// </summary>
public static class SongValidation
{
    public const int MaxTitleLength = 200;
    public const int MaxLyricsLength = 100_000;
    public const int MaxAuthorLength = 120;
    public const int MaxChordLength = 60;
    public const int MaxNotesLength = 4000;

    /// <summary>The slowest tempo kept, in beats per minute.</summary>
    public const int MinTempo = 20;

    /// <summary>The fastest tempo kept, in beats per minute.</summary>
    public const int MaxTempo = 300;

    public static readonly Error TitleRequired = new("song.title.required", "Give the song a title.");
    public static readonly Error TitleTooLong = new("song.title.too_long", $"A title is at most {MaxTitleLength} characters.");
    public static readonly Error LyricsRequired = new("song.lyrics.required", "Type or paste the words of the song.");
    public static readonly Error LyricsTooLong = new("song.lyrics.too_long", $"The words of a song are at most {MaxLyricsLength} characters.");
    public static readonly Error AuthorTooLong = new("song.author.too_long", $"An author is at most {MaxAuthorLength} characters.");
    public static readonly Error ChordTooLong = new("song.chord.too_long", $"A chord is at most {MaxChordLength} characters.");
    public static readonly Error NotesTooLong = new("song.notes.too_long", $"Notes are at most {MaxNotesLength} characters.");
    public static readonly Error TempoInvalid = new("song.tempo.invalid", $"Type the tempo as a whole number of beats per minute, from {MinTempo} to {MaxTempo}.");

    /// <summary>The song splits into more slides, or longer ones, than the screen shows whole.</summary>
    public static readonly Error SlidesCut = new("song.slides.cut", "This song has more slides, or longer ones, than the screen shows. Edit its words in the song dialog.");

    /// <summary>The draft the form's fields are saved as, or the first rule one of them broke.</summary>
    public static Result<SongDraft> CreateDraft(string title, string lyrics, string? author, string? tempo, string? chord, string? notes)
    {
        string cleanTitle = VisibleText.Line(title ?? string.Empty);
        if (cleanTitle.Length == 0) return Result<SongDraft>.Failure(TitleRequired);
        if (cleanTitle.Length > MaxTitleLength) return Result<SongDraft>.Failure(TitleTooLong);

        string cleanLyrics = (lyrics ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Trim();
        if (cleanLyrics.Length == 0) return Result<SongDraft>.Failure(LyricsRequired);
        if (cleanLyrics.Length > MaxLyricsLength) return Result<SongDraft>.Failure(LyricsTooLong);

        string? cleanAuthor = Optional(author is null ? null : VisibleText.Line(author));
        if (cleanAuthor?.Length > MaxAuthorLength) return Result<SongDraft>.Failure(AuthorTooLong);

        string? cleanChord = Optional(chord is null ? null : VisibleText.Line(chord));
        if (cleanChord?.Length > MaxChordLength) return Result<SongDraft>.Failure(ChordTooLong);

        string? cleanNotes = Optional(notes is null ? null : VisibleText.Lines(notes).Trim());
        if (cleanNotes?.Length > MaxNotesLength) return Result<SongDraft>.Failure(NotesTooLong);

        Result<int?> parsedTempo = ParseTempo(tempo);
        if (parsedTempo.IsFailure) return Result<SongDraft>.Failure(parsedTempo.Error);

        return Result<SongDraft>.Success(new SongDraft(cleanTitle, cleanLyrics, cleanAuthor, parsedTempo.Value, cleanChord, cleanNotes));
    }

    /// <summary>The tempo typed: none when blank, else a whole number from <see cref="MinTempo"/> to <see cref="MaxTempo"/>.</summary>
    public static Result<int?> ParseTempo(string? tempo)
    {
        if (string.IsNullOrWhiteSpace(tempo)) return Result<int?>.Success(null);

        return int.TryParse(tempo.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int value) && value is >= MinTempo and <= MaxTempo
            ? Result<int?>.Success(value)
            : Result<int?>.Failure(TempoInvalid);
    }

    /// <summary>
    /// Whether the song's slides are whole as the screen shows them, so a slide edited and written
    /// back loses none of the words <see cref="SlideSplitter.ForShowing"/> would cut.
    /// </summary>
    public static Result CheckSlides(string lyrics)
        => SlideSplitter.IsWithinLimits(SlideSplitter.Split(lyrics ?? string.Empty)) ? Result.Success() : Result.Failure(SlidesCut);

    private static string? Optional(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
}
