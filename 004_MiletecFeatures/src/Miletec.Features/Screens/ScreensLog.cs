/*
 * Defines log messages as partial methods marked with LoggerMessage, whose bodies the logging
 * source generator writes; callers pass their own ILogger plus the values named in each template.
 * Event IDs sit between 2290 and 2320 but are not declared in numeric order, so a new message
 * needs its ID checked against every existing one, and the generator flags duplicate IDs within
 * one class. Levels vary: widget moves and settings saves are Debug, refusals Warning, failures
 * Error.
 */
namespace Miletec.Features.Screens;

using Microsoft.Extensions.Logging;
using Miletec.Core.Output;
using Miletec.Core.Screens;

/// <summary>
/// Source-generated log messages for the screens feature.
/// </summary>
internal static partial class ScreensLog
{
    /// <summary>
    /// Each placeholder in a template must match a parameter name, which the generator checks at
    /// build time; screenCount fills the single placeholder here.
    /// </summary>
    [LoggerMessage(EventId = 2300, Level = LogLevel.Information, Message = "Screens workspace loaded {screenCount} screens.")]
    public static partial void ScreensLoaded(ILogger logger, int screenCount);

    [LoggerMessage(EventId = 2301, Level = LogLevel.Information, Message = "Screen {screenId} added.")]
    public static partial void ScreenAdded(ILogger logger, long screenId);

    [LoggerMessage(EventId = 2302, Level = LogLevel.Information, Message = "Screen {screenId} deleted.")]
    public static partial void ScreenDeleted(ILogger logger, long screenId);

    [LoggerMessage(EventId = 2303, Level = LogLevel.Warning, Message = "A screen change was refused: {reasonCode}.")]
    public static partial void ScreenRefused(ILogger logger, string reasonCode);

    /// <summary>
    /// The exception parameter has no placeholder; the generator attaches it to the log entry as
    /// its exception rather than formatting it into the message text.
    /// </summary>
    [LoggerMessage(EventId = 2304, Level = LogLevel.Error, Message = "A screen operation failed.")]
    public static partial void ScreensFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2305, Level = LogLevel.Information, Message = "Screen {screenId} display assignment changed; assigned: {isAssigned}.")]
    public static partial void DisplayAssigned(ILogger logger, long screenId, bool isAssigned);

    [LoggerMessage(EventId = 2306, Level = LogLevel.Information, Message = "Screen {screenId} edge margin set to {percent}%.")]
    public static partial void SafeMarginSet(ILogger logger, long screenId, double percent);

    [LoggerMessage(EventId = 2310, Level = LogLevel.Information, Message = "Canvas for screen {screenId} loaded with {widgetCount} widgets.")]
    public static partial void CanvasLoaded(ILogger logger, long screenId, int widgetCount);

    /// <summary>
    /// The parameter order differs from the placeholder order; the generator binds by name, so
    /// widgetKind still fills the first placeholder and screenId the second.
    /// </summary>
    [LoggerMessage(EventId = 2311, Level = LogLevel.Information, Message = "Widget {widgetKind} on screen {screenId} placed: {placed}.")]
    public static partial void WidgetToggled(ILogger logger, long screenId, WidgetKind widgetKind, bool placed);

    /// <summary>
    /// Logged at Debug, so it is dropped unless the logger enables that level; a widget at 10,20
    /// sized 300 by 200 renders as "now at 10,20 sized 300x200".
    /// </summary>
    [LoggerMessage(EventId = 2312, Level = LogLevel.Debug, Message = "Widget {widgetId} now at {x},{y} sized {width}x{height}.")]
    public static partial void WidgetMoved(ILogger logger, long widgetId, int x, int y, int width, int height);

    [LoggerMessage(EventId = 2314, Level = LogLevel.Information, Message = "Widget {widgetId} background media set to {usesBackground}.")]
    public static partial void WidgetBackgroundToggled(ILogger logger, long widgetId, bool usesBackground);

    [LoggerMessage(EventId = 2313, Level = LogLevel.Debug, Message = "Widget {widgetId} settings saved.")]
    public static partial void WidgetStyled(ILogger logger, long widgetId);

    [LoggerMessage(EventId = 2317, Level = LogLevel.Information, Message = "Widget {widgetId} clear background set to {transparent}.")]
    public static partial void WidgetNdiTransparent(ILogger logger, long widgetId, bool transparent);

    [LoggerMessage(EventId = 2318, Level = LogLevel.Information, Message = "Widget {widgetId} carries the media's sound: {carried}.")]
    public static partial void WidgetNdiMediaAudio(ILogger logger, long widgetId, bool carried);

    [LoggerMessage(EventId = 2319, Level = LogLevel.Information, Message = "Media widget {widgetId} plays the media's sound: {heard}.")]
    public static partial void WidgetMediaAudio(ILogger logger, long widgetId, bool heard);

    [LoggerMessage(EventId = 2316, Level = LogLevel.Information, Message = "Widget {widgetId} on the network set to {enabled}.")]
    public static partial void WidgetNdiEnabled(ILogger logger, long widgetId, bool enabled);

    [LoggerMessage(EventId = 2315, Level = LogLevel.Information, Message = "Widget {widgetId} network quality set to {quality}.")]
    public static partial void WidgetNdiQuality(ILogger logger, long widgetId, NdiQuality quality);

    /// <summary>
    /// Event ID 2290 falls below the 2300 from which the other IDs in this class start.
    /// </summary>
    [LoggerMessage(EventId = 2290, Level = LogLevel.Information, Message = "Widget {widgetId} camera: video {video}, audio {audio}.")]
    public static partial void WidgetCameraChanged(ILogger logger, long widgetId, bool video, bool audio);

    /// <summary>
    /// Records a widget change that finished after another screen was chosen; the template states
    /// the change was stored for the original screen and the canvas left untouched, with kind
    /// naming the widget kind involved.
    /// </summary>
    [LoggerMessage(EventId = 2320, Level = LogLevel.Information, Message = "A {kind} change for screen {screenId} finished after another screen was chosen; it was stored for that screen and the canvas was left alone.")]
    public static partial void WidgetChangeOvertaken(ILogger logger, long screenId, WidgetKind kind);
}
