/*
 * Tests how lyrics split into numbered slides and how slide edits write back the whole text. It
 * also covers the song form's cleaning and rules, how a paste is read into a title and lyrics, and
 * what a search query keeps. The shared lyrics mix \r\n, runs of blank lines and trailing spaces
 * so that normalisation shows in the results.
 */
using Miletec.Core.Language;
using Miletec.Core.Songs;

namespace Miletec.Tests.Core;

/// <summary>Slides, slide edits, the song form's rules and a pasted song.</summary>
public sealed class SongRulesTests
{
    /// <summary>
    /// Three verses split by one run of three blank lines and one single blank line, with \r\n and
    /// trailing spaces mixed in.
    /// </summary>
    private const string ThreeVerses = "Amazing grace\nhow sweet the sound\r\n\r\n\r\nThat saved a wretch  \n\nI once was lost";

    [Fact]
    public void Lyrics_split_into_numbered_slides_at_blank_lines()
    {
        var slides = SlideSplitter.Split(ThreeVerses);

        Assert.Equal([1, 2, 3], slides.Select(slide => slide.Number));
        Assert.Equal("Amazing grace\nhow sweet the sound", slides[0].Text);
        // Trailing spaces are trimmed from each slide, and text that is only whitespace gives no
        // slides.
        Assert.Equal("That saved a wretch", slides[1].Text);
        Assert.Empty(SlideSplitter.Split(" \n\t\n"));
    }

    [Fact]
    public void Showing_a_song_beyond_the_limits_keeps_300_slides_of_at_most_1000_characters()
    {
        // 310 slides of 1200 characters each, past both display limits.
        var lyrics = string.Join("\n\n", Enumerable.Range(0, 310).Select(_ => new string('x', 1200)));

        var shown = SlideSplitter.ForShowing(lyrics);

        // ForShowing cuts the song to 300 slides of 1000 characters, while CheckSlides refuses the
        // same lyrics.
        Assert.Equal(300, shown.Count);
        Assert.All(shown, slide => Assert.Equal(1000, slide.Text.Length));
        Assert.True(SongValidation.CheckSlides(lyrics).IsFailure);
        Assert.True(SongValidation.CheckSlides(ThreeVerses).IsSuccess);
    }

    [Fact]
    public void Slide_edits_write_back_the_whole_lyrics()
    {
        var slides = SlideSplitter.Split("one\n\ntwo\n\nthree");

        // Slides are numbered from 1. A replacement that holds a blank line becomes two slides,
        // and its \r\n is written as \n.
        Assert.Equal("one\n\n2a\n\n2b\n\nthree", SlideEdits.Replace(slides, 2, "2a\r\n\r\n2b").Value);
        Assert.Equal("one\n\none\n\ntwo\n\nthree", SlideEdits.Duplicate(slides, 1).Value);
        Assert.Equal("one\n\nthree", SlideEdits.Remove(slides, 2).Value);
        Assert.Equal(2, SlideEdits.SlidesIn("2a\r\n\r\n2b"));
        // Three slides with one replaced by two gives 3 - 1 + 2 = 4, and three slides less one
        // gives 2.
        Assert.Equal(4, SlideEdits.AfterReplace(3, 2, 2));
        Assert.Equal(2, SlideEdits.AfterRemove(3, 1));
    }

    [Fact]
    public void Slide_edits_refuse_an_empty_slide_a_missing_one_and_the_last_one()
    {
        var slides = SlideSplitter.Split("one\n\ntwo");

        // Whitespace alone counts as an empty slide, slide 3 of 2 and slide 0 both count as
        // missing, and the only slide cannot be removed.
        Assert.Equal(SlideEdits.SlideEmpty, SlideEdits.Replace(slides, 1, " \r\n ").Error);
        Assert.Equal(SlideEdits.SlideMissing, SlideEdits.Replace(slides, 3, "x").Error);
        Assert.Equal(SlideEdits.SlideMissing, SlideEdits.Duplicate(slides, 0).Error);
        Assert.Equal(SlideEdits.LastSlide, SlideEdits.Remove(SlideSplitter.Split("only"), 1).Error);
        Assert.Equal("song.slide.empty", SlideEdits.SlideEmpty.Code);
    }

    [Fact]
    public void A_draft_is_the_form_cleaned()
    {
        // Arguments: title, lyrics, blank, tempo " 72 ", an empty chord, and null. Inner runs of
        // whitespace in the title collapse to one space, lyrics are trimmed with \n endings, and
        // blanks become null.
        var draft = SongValidation.CreateDraft("  How  great\tthou art ", "\r\nO Lord my God\r\n\r\nThen sings  ", " ", " 72 ", "", null);

        Assert.True(draft.IsSuccess);
        Assert.Equal(new SongDraft("How great thou art", "O Lord my God\n\nThen sings", null, 72, null, null), draft.Value);
    }

    [Theory]
    [InlineData(" ", "words", null, null, "song.title.required")]
    [InlineData("Title", " \r\n ", null, null, "song.lyrics.required")]
    [InlineData("Title", "words", "12", null, "song.tempo.invalid")]
    [InlineData("Title", "words", null, "Chord that is far too long to be a chord at all, more than sixty", "song.chord.too_long")]
    public void A_draft_is_refused_with_the_rule_it_broke(string title, string lyrics, string? tempo, string? chord, string code)
    {
        Assert.Equal(code, SongValidation.CreateDraft(title, lyrics, null, tempo, chord, null).Error.Code);
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData(" 20 ", 20)]
    [InlineData("300", 300)]
    public void Tempo_reads_as_a_whole_number_of_beats(string? typed, int? expected)
    {
        var tempo = SongValidation.ParseTempo(typed);

        Assert.True(tempo.IsSuccess);
        Assert.Equal(expected, tempo.Value);
    }

    [Theory]
    [InlineData("19")]
    [InlineData("301")]
    [InlineData("-90")]
    [InlineData("1e2")]
    [InlineData("120.5")]
    public void Tempo_refuses_anything_else(string typed)
    {
        Assert.Equal(SongValidation.TempoInvalid, SongValidation.ParseTempo(typed).Error);
    }

    [Fact]
    public void A_paste_becomes_a_title_and_lyrics()
    {
        // The first line becomes the title. The no-break space and the tab each become a space,
        // giving two spaces in "mine  O", and the blank lines after the title are dropped.
        var pasted = LyricPaste.Read("  Blessed assurance \r\n\r\n\r\nJesus is mine\u00A0\tO what\r\n\r\nHeir of salvation\r\n");

        Assert.True(pasted.IsSuccess);
        Assert.Equal("Blessed assurance", pasted.Value.Title);
        Assert.Equal("Jesus is mine  O what\n\nHeir of salvation", pasted.Value.Lyrics);
        // A paste of one line serves as both the title and the lyrics.
        Assert.Equal(new PastedSong("One line", "One line"), LyricPaste.Read("One line").Value);
    }

    [Fact]
    public void A_paste_that_is_no_song_says_why()
    {
        Assert.Equal(LyricPaste.NothingCopied, LyricPaste.Read(" \r\n\t").Error);
        Assert.Equal(LyricPaste.TooLong, LyricPaste.Read(new string('a', 100_001)).Error);
        // A scheme link and a bare domain-like word are both refused as links.
        Assert.Equal(LyricPaste.LinkFound, LyricPaste.Read("Song title\ndds://songs/42").Error);
        Assert.Equal(LyricPaste.LinkFound, LyricPaste.Read("Song title\nplay along at worship.tempo").Error);
        Assert.Contains("100", LyricPaste.TooLong.Message, StringComparison.Ordinal);
    }

    [Fact]
    public void A_long_single_line_paste_keeps_every_word()
    {
        // Thirty words make 329 characters, more than the 200 a title may hold, so the title ends
        // on a whole word while the lyrics keep the full line.
        var line = string.Join(' ', Enumerable.Repeat("hallelujah", 30));

        var pasted = LyricPaste.Read(line).Value;

        Assert.True(pasted.Title.Length <= 200);
        Assert.EndsWith("hallelujah", pasted.Title, StringComparison.Ordinal);
        Assert.Equal(line, pasted.Lyrics);
    }

    [Fact]
    public void A_search_carries_the_typed_words_and_their_sounds()
    {
        // Punctuation is dropped, and the second "yesu" is a repeat of the first despite its
        // different case, so two words remain, each with its sound.
        var query = SongQuery.Parse("Yesu, yesu  en!", TanglishTable.Default);

        Assert.False(query.IsAll);
        Assert.Equal(["Yesu", "en"], query.Words);
        Assert.Equal(["yis", "in"], query.Sounds);
        // A blank query means everything, but punctuation alone gives no words and still does not
        // count as everything.
        Assert.True(SongQuery.Parse("  ", TanglishTable.Default).IsAll);
        Assert.Empty(SongQuery.Parse("?!", TanglishTable.Default).Words);
        Assert.False(SongQuery.Parse("?!", TanglishTable.Default).IsAll);
    }
}
