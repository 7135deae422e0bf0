/*
 * Defines the three screens a new setup starts with and the widgets on each, placed on a fixed
 * 1920 by 1080 canvas. Build pairs each widget list with a name from the caller's delegate, so
 * EnglishName or any other naming can be supplied. Each NDI output gets a zero-size rectangle, and
 * only the live-stream one has sending enabled.
 */
using Miletec.Core.Backgrounds;

namespace Miletec.Core.Screens;

/// <summary>
/// Unset fields give 24 units of padding on each axis and Crop, the fit WidgetCatalog.DefaultFit
/// gives every kind but Media.
/// </summary>
public sealed record StarterWidget(
    WidgetKind Kind,
    WidgetRect Bounds,
    bool UsesBackground = false,
    bool NdiEnabled = false,
    double PaddingHorizontal = 24,
    double PaddingVertical = 24,
    BackgroundFit Fit = BackgroundFit.Crop);

public sealed record StarterScreen(
    string Name,
    ScreenIcon Icon,
    IReadOnlyList<StarterWidget> Widgets);

/// <summary>
/// The screens a new setup starts with, laid out on a 1920 by 1080 canvas.
/// </summary>
public static class StarterScreens
{
    private const int CanvasWidth = 1920;
    private const int CanvasHeight = 1080;

    /// <summary>
    /// Returns Audience, Stage and LiveStream in that order, calling nameOf once per screen; every
    /// call hands out the same widget lists.
    /// </summary>
    public static IReadOnlyList<StarterScreen> Build(
        Func<ScreenIcon, string> nameOf)
    {
        ArgumentNullException.ThrowIfNull(nameOf);

        return
        [
            new(nameOf(ScreenIcon.Audience), ScreenIcon.Audience, Audience),
            new(nameOf(ScreenIcon.Stage), ScreenIcon.Stage, Stage),
            new(nameOf(ScreenIcon.LiveStream), ScreenIcon.LiveStream, LiveStream)
        ];
    }

    /// <summary>
    /// Any icon outside these three falls back to "Screen".
    /// </summary>
    public static string EnglishName(ScreenIcon icon) => icon switch
    {
        ScreenIcon.Audience => "Audience",
        ScreenIcon.Stage => "Stage",
        ScreenIcon.LiveStream => "Live stream",
        _ => "Screen"
    };

    private static readonly IReadOnlyList<StarterWidget> Audience =
    [
        // The media widget, first so what it draws is underneath whatever else
        // the screen shows.
        new(WidgetKind.Media,
            new WidgetRect(0, 0, CanvasWidth, CanvasHeight), Fit: BackgroundFit.Fit),
        new(WidgetKind.CurrentSlide,
            new WidgetRect(0, 0, CanvasWidth, CanvasHeight), UsesBackground: true,
            PaddingHorizontal: 150, PaddingVertical: 110),
        new(WidgetKind.CurrentVerse,
            new WidgetRect(0, 0, CanvasWidth, CanvasHeight), UsesBackground: true,
            PaddingHorizontal: 150, PaddingVertical: 200),
        new(WidgetKind.VerseReference, new WidgetRect(150, 60, 1620, 110)),
        new(WidgetKind.NdiOutput, new WidgetRect(0, 0, 0, 0))
    ];

    /// <summary>
    /// Slide and verse widgets share the same boxes. The top row is spaced evenly: clock 60 to 440,
    /// reference 480 to 1440, countdown 1480 to 1860, leaving 60 on each side.
    /// </summary>
    private static readonly IReadOnlyList<StarterWidget> Stage =
    [
        new(WidgetKind.CurrentSlide, new WidgetRect(60, 200, 1800, 560)),
        new(WidgetKind.NextSlide, new WidgetRect(60, 800, 1800, 240)),
        new(WidgetKind.CurrentVerse, new WidgetRect(60, 200, 1800, 560)),
        new(WidgetKind.NextVerse, new WidgetRect(60, 800, 1800, 240)),
        new(WidgetKind.VerseReference, new WidgetRect(480, 50, 960, 120)),
        new(WidgetKind.CurrentTime, new WidgetRect(60, 50, 380, 120)),
        new(WidgetKind.CountdownTimer, new WidgetRect(1480, 50, 380, 120)),
        // Present, but not sending.
        new(WidgetKind.NdiOutput, new WidgetRect(0, 0, 0, 0))
    ];

    /// <summary>
    /// The lyrics box is derived from the catalog's fractions, e.g. left 0.06 × 1920 = 115.2,
    /// rounded to 115 before WidgetLayout.Clamp.
    /// </summary>
    private static readonly IReadOnlyList<StarterWidget> LiveStream =
    [
        new(WidgetKind.TwoLineLyrics,
            WidgetCatalog.DefaultRect(WidgetKind.TwoLineLyrics, CanvasWidth, CanvasHeight)),
        new(WidgetKind.NdiOutput, new WidgetRect(0, 0, 0, 0), NdiEnabled: true)
    ];
}
