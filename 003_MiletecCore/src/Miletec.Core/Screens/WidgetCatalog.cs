using Miletec.Core.Backgrounds;

namespace Miletec.Core.Screens;

/// <summary>
/// What the editor knows about each widget kind: its group, its name, its sample
/// text and where it goes by default.
/// </summary>
public static class WidgetCatalog
{
    /// <summary>
    /// Every kind a widget can be. <see cref="IsDrawn"/> decides which of them
    /// appear on a screen.
    /// </summary>
    public static IReadOnlyList<WidgetKind> All { get; } =
    [
        WidgetKind.CurrentSlide, WidgetKind.NextSlide, WidgetKind.TwoLineLyrics,
        WidgetKind.CurrentVerse, WidgetKind.NextVerse, WidgetKind.VerseReference,
        WidgetKind.CurrentTime, WidgetKind.CountdownTimer, WidgetKind.AlertMessage,
        WidgetKind.Camera, WidgetKind.Media, WidgetKind.NdiOutput
    ];

    /// <summary>
    /// An NDI output is not drawn on a screen; every other kind is.
    /// </summary>
    public static bool IsDrawn(WidgetKind kind) => kind is not WidgetKind.NdiOutput;

    public static bool IsCamera(WidgetKind kind) => kind is WidgetKind.Camera;

    /// <summary>
    /// The groups the editor shows widgets under, in order. A kind belongs to
    /// exactly one of them.
    /// </summary>
    public static IReadOnlyList<WidgetGroup> Groups { get; } =
    [
        WidgetGroup.Common, WidgetGroup.Songs, WidgetGroup.Bible, WidgetGroup.Media
    ];

    public static WidgetGroup GroupOf(WidgetKind kind) => kind switch
    {
        WidgetKind.CurrentSlide or WidgetKind.NextSlide or WidgetKind.TwoLineLyrics
            => WidgetGroup.Songs,
        WidgetKind.CurrentVerse or WidgetKind.NextVerse or WidgetKind.VerseReference
            => WidgetGroup.Bible,
        WidgetKind.Media => WidgetGroup.Media,
        _ => WidgetGroup.Common
    };

    public static string GroupName(WidgetGroup group) => group switch
    {
        WidgetGroup.Songs => "Songs",
        WidgetGroup.Bible => "Bible",
        WidgetGroup.Media => "Background",
        _ => "All"
    };

    /// <summary>
    /// Common widgets stand on every bar - they show on every screen - and the
    /// others only on theirs. With no tab chosen every widget shows.
    /// </summary>
    public static bool IsShownWhileDesigning(WidgetKind kind, WidgetGroup? tab) =>
        tab is null || GroupOf(kind) is WidgetGroup.Common || GroupOf(kind) == tab;

    public static bool IsMedia(WidgetKind kind) => kind is WidgetKind.Media;

    /// <summary>
    /// How a widget's picture fits its box by default: Media keeps its picture
    /// whole, everything else fills its box by cropping what does not fit.
    /// </summary>
    public static BackgroundFit DefaultFit(WidgetKind kind) =>
        IsMedia(kind) ? BackgroundFit.Fit : BackgroundFit.Crop;

    /// <summary>
    /// The order a screen's widgets are drawn in: a background goes before the
    /// text that stands on it, not after. Everything else keeps the order it
    /// was given in.
    /// </summary>
    /// <remarks>
    /// The sort is stable, so the order a designer gave the text widgets in is
    /// kept - only a background is pulled to the front of all of them.</remarks>
    public static IReadOnlyList<T> InDrawingOrder<T>(
        IEnumerable<T> widgets, Func<T, WidgetKind> kindOf)
    {
        ArgumentNullException.ThrowIfNull(widgets);
        ArgumentNullException.ThrowIfNull(kindOf);

        var ordered = new List<T>();
        ordered.AddRange(widgets.OrderBy(widget => IsMedia(kindOf(widget)) ? 0 : 1));
        return ordered;
    }

    public static bool IsVerse(WidgetKind kind) =>
        kind is WidgetKind.CurrentVerse or WidgetKind.NextVerse;

    /// <summary>
    /// The kind a newly placed widget should come with an accessory widget for,
    /// given what is already in the screen - or nothing, because a verse or a
    /// reference is already there, or the kind is not a verse at all.
    /// </summary>
    public static WidgetKind? PlacedWith(
        WidgetKind kind, IReadOnlyCollection<WidgetKind> alreadyPlaced)
    {
        ArgumentNullException.ThrowIfNull(alreadyPlaced);

        if (!IsVerse(kind) ||
            alreadyPlaced.Any(IsVerse) ||
            alreadyPlaced.Contains(WidgetKind.VerseReference))
        {
            return null;
        }

        return WidgetKind.VerseReference;
    }

    /// <summary>
    /// The fewest lines a text widget of this kind shows.
    /// </summary>
    public static int MinLines(WidgetKind kind) => kind switch
    {
        // The point of such a widget is two lines of it.
        WidgetKind.TwoLineLyrics => 2,
        _ => 1
    };

    public static string DisplayName(WidgetKind kind) => kind switch
    {
        WidgetKind.CurrentSlide => "Current slide",
        WidgetKind.NextSlide => "Next slide",
        WidgetKind.TwoLineLyrics => "Lyrics",
        WidgetKind.CurrentTime => "Clock",
        WidgetKind.CountdownTimer => "Countdown",
        WidgetKind.AlertMessage => "Alert message",
        WidgetKind.Camera => "Camera",
        WidgetKind.NdiOutput => "NDI output",
        WidgetKind.CurrentVerse => "Current verse",
        WidgetKind.NextVerse => "Next verse",
        WidgetKind.VerseReference => "Reference",
        WidgetKind.Media => "Background",
        _ => kind.ToString()
    };

    /// <summary>
    /// The placeholder text a widget shows when there is no live text to give it.
    /// </summary>
    public static string SampleText(WidgetKind kind) => kind switch
    {
        WidgetKind.CurrentSlide => "Current slide",
        WidgetKind.NextSlide => "Next slide",
        WidgetKind.TwoLineLyrics => "Lyrics",
        WidgetKind.CurrentTime => "Clock",
        WidgetKind.CountdownTimer => "Countdown",
        WidgetKind.AlertMessage => "Alert message",
        WidgetKind.Camera => "Camera",
        // An output draws no text of its own.
        WidgetKind.NdiOutput => "",
        WidgetKind.CurrentVerse => "Current verse",
        WidgetKind.NextVerse => "Next verse",
        WidgetKind.VerseReference => "Reference",
        _ => DisplayName(kind)
    };

    /// <summary>
    /// The rectangle a screen draws this kind in when nothing has placed it -
    /// proportional to the canvas, and inside it.
    /// </summary>
    public static WidgetRect DefaultRect(WidgetKind kind, int canvasWidth, int canvasHeight)
    {
        // An output has no place on a screen of its own.
        if (!IsDrawn(kind)) { return new WidgetRect(0, 0, 0, 0); }

        var (left, top, width, height) = kind switch
        {
            WidgetKind.CurrentSlide or WidgetKind.CurrentVerse => (0.08, 0.25, 0.84, 0.50),
            WidgetKind.NextSlide or WidgetKind.NextVerse => (0.08, 0.78, 0.52, 0.16),
            WidgetKind.VerseReference => (0.08, 0.15, 0.84, 0.09),

            // Near the bottom.
            WidgetKind.TwoLineLyrics => (0.06, 0.74, 0.88, 0.18),

            WidgetKind.CurrentTime => (0.78, 0.04, 0.18, 0.10),
            WidgetKind.CountdownTimer => (0.36, 0.04, 0.28, 0.14),

            WidgetKind.AlertMessage => (0.08, 0.06, 0.60, 0.12),

            // The whole canvas.
            WidgetKind.Camera => (0.00, 0.00, 1.00, 1.00),

            // The whole canvas, behind whatever else the screen carries.
            WidgetKind.Media => (0.00, 0.00, 1.00, 1.00),

            _ => (0.10, 0.10, 0.30, 0.20)
        };

        return WidgetLayout.Clamp(
            new WidgetRect(
                (int)Math.Round(left * canvasWidth), (int)Math.Round(top * canvasHeight),
                (int)Math.Round(width * canvasWidth), (int)Math.Round(height * canvasHeight)),
            canvasWidth, canvasHeight);
    }
}
