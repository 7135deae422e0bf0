/*
 * Exercises the state behind what is live. LiveOutput holds a song deck, the slide shown and a
 * line-pair index within that slide. LiveScripture shows a chapter's verses through the same
 * LiveOutput, so showing a verse clears the song, and showing a song clears the verse. StageNotes
 * keeps the typed note apart from what is displayed. The Changed counters check which calls raise
 * events and which leave the screen as it was.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Miletec.Core.Bible;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Live;

namespace Miletec.Tests.Features;

/// <summary>What is live: a song slide and its line pairs, a verse, and the stage note.</summary>
public sealed class LiveTests
{
    /// <summary>
    /// Three slides. The first has four lines, which make two line pairs (0 and 1); the other two
    /// slides have one line each.
    /// </summary>
    private static readonly SongSlide[] Deck =
    [
        new(1, "Amazing grace\nhow sweet the sound\nthat saved a wretch\nlike me"),
        new(2, "I once was lost"),
        new(3, "Was blind"),
    ];

    /// <summary>
    /// Book 43, chapter 3, holding only verses 16 to 18, so stepping stops after 18 and verse 99 is
    /// absent.
    /// </summary>
    private static readonly BibleChapter John3 = new(
        new BibleBook(43, "John", 21), 3,
        [new(16, "For God so loved the world"), new(17, "For God sent not his Son"), new(18, "He that believeth")]);

    [Fact]
    public void A_song_slide_goes_live_and_steps_through_its_deck()
    {
        var live = new LiveOutput();
        var changes = 0;
        live.Changed += (_, _) => changes++;

        // Showing slide 2 of 3 makes NextText preview slide 3. Next reaches slide 3, the Next
        // after it fails at the end, and Previous returns to slide 2.
        Assert.True(live.Show("Amazing Grace", Deck, 2));
        Assert.Equal("Was blind", live.Current!.NextText);
        Assert.True(live.Next());
        Assert.False(live.Next());
        Assert.Equal(3, live.Current!.Number);
        Assert.True(live.Previous());

        // A slide the deck doesn't have changes nothing.
        Assert.False(live.Show("Amazing Grace", Deck, 4));
        Assert.Equal((2, 3), (live.Current!.Number, live.Current.Count));
        // Three changes: the Show, the successful Next and the Previous. The failed Next and the
        // refused Show raise none.
        Assert.Equal(3, changes);

        // Clear empties the deck as well as the current slide, so there is nothing left to step
        // to.
        live.Clear();
        Assert.Null(live.Current);
        Assert.Empty(live.Deck);
        Assert.False(live.Next());
    }

    [Fact]
    public void Line_pairs_step_within_a_slide_and_start_over_on_the_next()
    {
        var live = new LiveOutput();
        // With nothing shown, line stepping has nothing to move and fails.
        Assert.False(live.NextLines());
        live.Show("Amazing Grace", Deck, 1);

        Assert.False(live.PreviousLines());
        // The four-line slide has pairs 0 and 1: one step forward works, and a second step is
        // refused.
        Assert.True(live.NextLines());
        Assert.Equal(1, live.LinePair);
        Assert.False(live.NextLines());

        // Moving to another slide resets LinePair to 0, and slide 2's single line offers no
        // further pair.
        live.Next();
        Assert.Equal(0, live.LinePair);
        Assert.False(live.NextLines());
    }

    [Fact]
    public void A_verse_live_steps_and_shares_the_screen_with_songs_one_at_a_time()
    {
        var songs = new LiveOutput();
        var scripture = new LiveScripture(songs, NullLogger<LiveScripture>.Instance);
        songs.Show("Amazing Grace", Deck, 1);

        // Putting a verse up takes the song slide down: only one of the two is on screen at a
        // time.
        Assert.True(scripture.Show(John3, 16));
        Assert.Null(songs.Current);
        Assert.Equal((43, 3, 16), (scripture.Current!.Book, scripture.Current.Chapter, scripture.Current.Number));
        Assert.True(scripture.Next());
        Assert.True(scripture.Next());
        Assert.False(scripture.Next());
        // A verse the chapter lacks is refused and leaves verse 18 current.
        Assert.False(scripture.Show(John3, 99));
        Assert.Equal(18, scripture.Current!.Number);
        Assert.True(scripture.Previous());
        Assert.Equal(17, scripture.Current!.Number);

        // Showing a song clears both the verse and the chapter it came from.
        songs.Show("Amazing Grace", Deck, 1);
        Assert.Null(scripture.Current);
        Assert.Null(scripture.Chapter);
    }

    [Fact]
    public void A_stage_note_reaches_the_screen_only_while_shown_and_announces_only_what_changes_there()
    {
        var notes = new StageNotes(NullLogger<StageNotes>.Instance);
        var changes = 0;
        notes.Changed += (_, _) => changes++;

        // The Show made before any text, followed by the Write, leaves Display null. The Show
        // after the text exists puts up the trimmed note.
        notes.Show();
        notes.Write("  Last verse again  ");
        Assert.Null(notes.State.Display);
        notes.Show();
        Assert.Equal("Last verse again", notes.State.Display);
        notes.Write("Last verse again");
        // Stop takes the note off the screen but keeps its Text for the next Show.
        notes.Stop();
        Assert.Null(notes.State.Display);
        Assert.Equal("Last verse again", notes.State.Text);
        // The test expects two changes: the note appearing at the second Show and leaving at Stop.
        // Rewriting the same text and editing while hidden raise nothing.
        Assert.Equal(2, changes);
    }
}
