using Microsoft.Extensions.Logging;

using Miletec.Core.Live;

using Miletec.Core.Songs;



namespace Miletec.Features.Shared.Live;



/// <summary>

/// What the congregation is seeing: at most one slide, with its deck so it can step to its

/// neighbours. Every mutation raises <see cref="Changed"/> so the operator's mirror and the

/// audience screen redraw from the same state. A change of slides also drops the selected

/// pair of lines — one song's second pair is meaningless in the next one — so line focus is

/// remembered per slide, not per operator.

/// </summary>

public sealed class LiveOutput : ILiveOutput

{

    private IReadOnlyList<SongSlide> _deck = Array.Empty<SongSlide>();

    private string _sourceTitle = string.Empty;



    public event EventHandler Changed;



    public LiveSlide Current { get; private set; }



    /// <summary>

    /// Which pair of lines of the current slide is shown: a verse page is often too tall for a

    /// projector unless an operator can put it on two lines at a time.

    /// </summary>

    public int LinePair { get; private set; }



    public IReadOnlyList<SongSlide> Deck => _deck;



    public bool Show(string sourceTitle, IReadOnlyList<SongSlide> slides, int number)

    {

        ArgumentNullException.ThrowIfNull(slides);

        // Copied so that later changes to the caller's list cannot alter what is on air or where
        // stepping leads.
        IReadOnlyList<SongSlide> deck = [.. slides];

        var slide = LiveSlide.From(sourceTitle, deck, number);

        // When the number is refused, whatever is on air stays as it was and Changed is not
        // raised.
        if (slide is null)

        {

            return false;

        }



        _deck = deck;

        _sourceTitle = sourceTitle ?? string.Empty;

        Current = slide;

        // Every new slide starts at its first pair of lines.
        LinePair = 0;

        Changed?.Invoke(this, EventArgs.Empty);

        return true;

    }



    public bool Next() => Step(1);



    public bool Previous() => Step(-1);



    public bool NextLines() => StepLines(1);



    public bool PreviousLines() => StepLines(-1);



    public void Clear()

    {

        // Clearing when nothing is on air raises no Changed.
        if (Current is null)

        {

            return;

        }



        Current = null;

        LinePair = 0;

        _deck = Array.Empty<SongSlide>();

        _sourceTitle = string.Empty;

        Changed?.Invoke(this, EventArgs.Empty);

    }



    private bool Step(int by)

    {

        var current = Current;

        if (current is null)

        {

            return false;

        }



        // When From gives nothing for the neighbouring number, the current slide and its line pair
        // stay unchanged.
        var next = LiveSlide.From(_sourceTitle, _deck, current.Number + by);

        if (next is null)

        {

            return false;

        }



        Current = next;

        LinePair = 0;

        Changed?.Invoke(this, EventArgs.Empty);

        return true;

    }



    private bool StepLines(int by)

    {

        var current = Current;

        if (current is null)

        {

            return false;

        }



        var pair = LinePair + by;

        // Valid pairs run from 0 to one less than the count. With three pairs, 0, 1 and 2 are
        // allowed, and a text with none allows no step.
        if (pair < 0 || pair >= LyricPairs.CountIn(current.Text))

        {

            return false;

        }



        LinePair = pair;

        Changed?.Invoke(this, EventArgs.Empty);

        return true;

    }

}
