using Microsoft.Extensions.Logging;

using Miletec.Core.Bible;

using Miletec.Core.Live;



namespace Miletec.Features.Shared.Live;



/// <summary>

/// What the congregation is seeing of the Bible: one verse, with its chapter so it can step to

/// its neighbours. A song put on air takes the slot over; this keeps no deck of its own.

/// </summary>

public sealed class LiveScripture : ILiveScripture

{

    private readonly ILiveOutput _songs;

    private readonly ILogger<LiveScripture> _logger;



    private BibleChapter _chapter;



    public LiveScripture(ILiveOutput songs, ILogger<LiveScripture> logger)

    {

        _songs = songs ?? throw new ArgumentNullException(nameof(songs));

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));



        // Listens to the song output so that a song going on air clears the verse.
        _songs.Changed += OnSongsChanged;

    }



    public event EventHandler Changed;



    public LiveVerse Current { get; private set; }



    /// <summary>The chapter a verse is stepped through, or nothing when none is on air.</summary>

    public BibleChapter Chapter => _chapter;



    public bool Show(BibleChapter chapter, int verse)

    {

        ArgumentNullException.ThrowIfNull(chapter);



        // A copy of the chapter's own list, so it cannot change under the screen.

        var stable = chapter with { Verses = [.. chapter.Verses] };

        var shown = LiveVerse.From(stable, verse);

        if (shown is null)

        {

            return false;

        }



        _chapter = stable;

        Current = shown;

        // The verse is set before songs are cleared. When the song output then reports no current
        // slide, OnSongsChanged leaves the new verse in place.
        _songs.Clear();

        Announce();

        return true;

    }



    public bool Next() => Step(1);



    public bool Previous() => Step(-1);



    public void Clear()

    {

        if (Current is null)

        {

            return;

        }



        Current = null;

        _chapter = null;

        Announce();

    }



    private bool Step(int by)

    {

        // With nothing on air there is no chapter to step through, so both directions return
        // false.
        if (Current is not { } current || _chapter is not { } chapter)

        {

            return false;

        }



        var next = LiveVerse.From(chapter, current.Number + by);

        if (next is null)

        {

            return false;

        }



        Current = next;

        Announce();

        return true;

    }



    private void OnSongsChanged(object sender, EventArgs e)

    {

        // Putting a song's slide on air takes the slot, as it does for the other way round.

        if (_songs.Current is not null)

        {

            // Clear does nothing when no verse is on air, so a song change with scripture off
            // stays quiet.
            Clear();

        }

    }



    private void Announce()

    {

        // Only the on or off state is logged, never the verse.
        SharedLog.ScriptureChanged(_logger, Current is null ? "cleared" : "showing");

        Changed?.Invoke(this, EventArgs.Empty);

    }

}
