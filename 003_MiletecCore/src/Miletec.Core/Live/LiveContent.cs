using System.Linq;
using Miletec.Core.Bible;
using Miletec.Core.Playback;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;

namespace Miletec.Core.Live;

/// <summary>A record, so the presenter republishes only on a true change rather than
/// redrawing the output for a value that is equal to the one already showing.</summary>
public sealed record LiveContent
{
    /// <summary>
    /// Clock is an empty string rather than null because the property is non-nullable. LinePair 0
    /// is the first group.
    /// </summary>
    private static readonly LiveContent empty = new LiveContent(null, string.Empty, null, null, 0, null, null);

    public LiveContent(LiveSlide? Slide, string Clock, string? Countdown, string? Alert, int LinePair = 0, LiveVerse? Verse = null, LiveMedia? Media = null)
    {
        slide = Slide;
        clock = Clock;
        countdown = Countdown;
        alert = Alert;
        linePair = LinePair;
        verse = Verse;
        media = Media;
    }
    private readonly LiveSlide? slide;
    private readonly string clock;
    private readonly string? countdown;
    private readonly string? alert;
    private readonly int linePair;
    private readonly LiveVerse? verse;
    private readonly LiveMedia? media;

    public LiveSlide? Slide
    {
        get => slide;
        init => slide = value;
    }

    public string Clock
    {
        get => clock;
        init => clock = value;
    }

    public string? Countdown
    {
        get => countdown;
        init => countdown = value;
    }

    /// <summary>Freeform operator-typed urgent text. Null or empty means no alert is shown, so
    /// a screen with an Alert Message element renders nothing until the operator types one.</summary>
    public string? Alert
    {
        get => alert;
        init => alert = value;
    }

    /// <summary>Which two-line group of the current slide is showing, counted from zero. An
    /// operator choice, not slide state: the slide keeps its whole text, the operator pages
    /// through it two lines at a time. Carried here so the presenter can snapshot and restore
    /// it like any other part of what is on screen.</summary>
    /// <remarks>Clamped against the slide that is showing at the moment. Restoring a saved pair
    /// against a shorter slide lands on its last group rather than an empty one.</remarks>
    public int LinePair
    {
        get => linePair;
        init => linePair = value;
    }

    /// <summary>The current verse and its neighbour. Null when no verse is loaded.</summary>
    public LiveVerse? Verse
    {
        get => verse;
        init => verse = value;
    }

    /// <summary>The media playback state. Carried so the presenter can snapshot and restore it
    /// like any other part of what is on screen. Null when no media is loaded.</summary>
    public LiveMedia? Media
    {
        get => media;
        init => media = value;
    }

    /// <summary>What is on screen before the operator has chosen anything.</summary>
    public static LiveContent Empty => empty;

    /// <summary>The rendered text of one widget, reading the fields the element points at.</summary>
    /// <remarks>This overload assumes the element stands alone on screen. A screen showing several
    /// elements hands over the kinds it is actually showing, so the reference beside one pane
    /// accounts for the other.</remarks>
    public string TextFor(WidgetKind kind)
    {
        // Only the element itself is passed as on screen. So for VerseReference, neither verse
        // pane counts as showing.
        return TextFor(kind, [kind]);
    }

    /// <summary>The rendered text of one widget, reading the fields the element points at.</summary>
    public string TextFor(WidgetKind kind, System.Collections.Generic.IReadOnlyCollection<WidgetKind> onScreen)
    {
        // Every widget, including the clock, is cut to the same MaxLiveText limit after rendering.
        // So no kind can exceed it.
        return TextBounds.Cut(Render(kind, onScreen), TextBounds.MaxLiveText);
    }

    private string Render(WidgetKind kind, System.Collections.Generic.IReadOnlyCollection<WidgetKind> onScreen)
    {
        return kind switch
        {
            WidgetKind.CurrentSlide => Slide?.Text ?? string.Empty,
            WidgetKind.NextSlide => Slide?.NextText ?? string.Empty,
            WidgetKind.TwoLineLyrics => LyricPairs.At(Slide?.Text, LinePair),
            WidgetKind.CurrentTime => Clock,
            WidgetKind.CountdownTimer => Countdown ?? string.Empty,
            WidgetKind.AlertMessage => Alert ?? string.Empty,
            WidgetKind.CurrentVerse => Verse?.Display ?? string.Empty,
            WidgetKind.NextVerse => Verse?.NextDisplay ?? string.Empty,
            WidgetKind.VerseReference => Verse?.ReferenceFor(onScreen.Contains(WidgetKind.CurrentVerse), onScreen.Contains(WidgetKind.NextVerse)) ?? string.Empty,
            _ => string.Empty,
        };
    }

    /// <summary>
    /// The out parameters follow the constructor's order, so positional patterns and deconstruction
    /// line up with construction.
    /// </summary>
    public void Deconstruct(out LiveSlide? Slide, out string Clock, out string? Countdown, out string? Alert, out int LinePair, out LiveVerse? Verse, out LiveMedia? Media)
    {
        Slide = this.Slide;
        Clock = this.Clock;
        Countdown = this.Countdown;
        Alert = this.Alert;
        LinePair = this.LinePair;
        Verse = this.Verse;
        Media = this.Media;
    }
}
