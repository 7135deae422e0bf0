/*
 * Each partial method is filled in by the LoggerMessage source generator, which checks the level
 * before formatting anything. Placeholders in the template bind by name to same-named parameters,
 * and an Exception parameter is attached to the entry as its exception rather than written into
 * the text.
 */
using Microsoft.Extensions.Logging;
using Miletec.Core.Live;

namespace Miletec.Features.Shared;

/// <summary>
/// Messages written by what the screens share: the output preview, stage notes,
/// scripture and the countdown. The event ids are in the 24xx block.
/// </summary>
internal static partial class SharedLog
{
    /// <summary>
    /// Debug level, so this is written only if debug logging is on for the category of the logger
    /// passed in.
    /// </summary>
    [LoggerMessage(EventId = 2400, Level = LogLevel.Debug,
        Message = "Output preview listed {screenCount} screens.")]
    public static partial void ScreensListed(ILogger logger, int screenCount);

    [LoggerMessage(EventId = 2401, Level = LogLevel.Debug,
        Message = "Output preview showing screen {screenId} with {widgetCount} widgets.")]
    public static partial void PreviewLoaded(ILogger logger, long screenId, int widgetCount);

    [LoggerMessage(EventId = 2403, Level = LogLevel.Error,
        Message = "The output preview could not be built.")]
    public static partial void PreviewFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2404, Level = LogLevel.Warning,
        Message = "Background {itemId} is set on a screen but its file is missing.")]
    public static partial void BackgroundMissing(ILogger logger, long itemId);

    [LoggerMessage(EventId = 2407, Level = LogLevel.Information,
        Message = "A stage note is now {state}.")]
    public static partial void StageNoteChanged(ILogger logger, string state);

    [LoggerMessage(EventId = 2408, Level = LogLevel.Debug,
        Message = "Scripture on the screens is now {state}.")]
    public static partial void ScriptureChanged(ILogger logger, string state);

    /// <summary>
    /// The status placeholder is filled from the enum's string form, so it shows the member name.
    /// The seconds placeholder shows the plain number.
    /// </summary>
    [LoggerMessage(EventId = 2405, Level = LogLevel.Debug,
        Message = "Countdown is now {status} with {seconds} seconds left.")]
    public static partial void CountdownChanged(ILogger logger, CountdownStatus status, long seconds);

    [LoggerMessage(EventId = 2406, Level = LogLevel.Error,
        Message = "The countdown tick failed and the countdown was paused.")]
    public static partial void CountdownFailed(ILogger logger, Exception exception);

    /// <summary>
    /// This only reports the failure. Keeping the countdown running is up to whoever calls it.
    /// </summary>
    [LoggerMessage(EventId = 2409, Level = LogLevel.Error,
        Message = "Something showing the countdown failed; the countdown carries on.")]
    public static partial void CountdownListenerFailed(ILogger logger, Exception exception);

    /// <summary>
    /// The generated method writes on every call. Holding back repeats for a minute must happen
    /// before it is called, and 2412 later reports how many were held back.
    /// </summary>
    [LoggerMessage(EventId = 2411, Level = LogLevel.Warning,
        Message = "The same {kind} is repeating in something showing the countdown; until a minute has passed, further repeats are counted rather than written.")]
    public static partial void CountdownListenerRepeating(ILogger logger, string kind);

    [LoggerMessage(EventId = 2412, Level = LogLevel.Warning,
        Message = "Before this, the same failure in something showing the countdown repeated {count} more times without being written out.")]
    public static partial void CountdownListenerRepeated(ILogger logger, int count);
}
