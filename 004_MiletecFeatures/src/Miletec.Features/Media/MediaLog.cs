/*
 * Declares logging methods for the media features through the LoggerMessage source generator, each
 * with a fixed event id and level, so callers pass only a logger and an exception or import
 * counts.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Media;

/// <summary>Diagnostic log calls for the media features.</summary>
internal static partial class MediaLog
{
    [LoggerMessage(EventId = 2900, Level = LogLevel.Warning,
        Message = "A Media page action failed.")]
    public static partial void CommandFailed(ILogger logger, Exception exception);

    /// <summary>
    /// The message placeholders are filled from the added, refused and cancelled parameters,
    /// matched by name.
    /// </summary>
    [LoggerMessage(EventId = 2901, Level = LogLevel.Information,
        Message = "Media import finished: {added} added, {refused} refused, cancelled: {cancelled}.")]
    public static partial void ImportFinished(ILogger logger, int added, int refused, bool cancelled);

    /// <summary>
    /// The exception is attached to the entry, not written into the message text.
    /// </summary>
    [LoggerMessage(EventId = 2902, Level = LogLevel.Warning,
        Message = "The media library could not be read for the Media page.")]
    public static partial void LoadFailed(ILogger logger, Exception exception);
}
