/*
 * Declares the structured log entries for screens going out to displays and onto the network. The
 * logging source generator writes each partial method's body, so callers pass an ILogger and the
 * values that the message template names. Event ids run from 1420 to 1434, one per entry. Entries
 * are Information, except the two failures at Error and display health at Warning.
 */
using Microsoft.Extensions.Logging;

using Miletec.Core.Output;

namespace Miletec.Features.Shared.Output;

internal static partial class OutputLog
{
    /// <summary>
    /// Each placeholder is bound to the parameter of the same name. The generator rejects a
    /// template whose placeholder has no matching parameter, so rename a parameter and its
    /// placeholder together.
    /// </summary>
    [LoggerMessage(EventId = 1420, Level = LogLevel.Information, Message = "Screen {screenId} is now going out at {width}x{height}.")]
    public static partial void OutputOpened(ILogger logger, long screenId, int width, int height);

    [LoggerMessage(EventId = 1421, Level = LogLevel.Information, Message = "Screen {screenId} moved to a display of {width}x{height}.")]
    public static partial void OutputMoved(ILogger logger, long screenId, int width, int height);

    [LoggerMessage(EventId = 1422, Level = LogLevel.Information, Message = "Screen {screenId} is no longer going out.")]
    public static partial void OutputClosed(ILogger logger, long screenId);

    [LoggerMessage(EventId = 1423, Level = LogLevel.Information, Message = "Outputs switched on.")]
    public static partial void OutputsEnabled(ILogger logger);

    [LoggerMessage(EventId = 1424, Level = LogLevel.Information, Message = "Outputs switched off.")]
    public static partial void OutputsDisabled(ILogger logger);

    /// <summary>
    /// The exception is not named in the template. The generator attaches it to the entry as its
    /// exception, so the stack trace reaches the log without being formatted into the message text.
    /// </summary>
    [LoggerMessage(EventId = 1425, Level = LogLevel.Error, Message = "Bringing the displays into line failed.")]
    public static partial void OutputFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1426, Level = LogLevel.Information, Message = "Screen {screenId} sending set to {sending}.")]
    public static partial void ScreenSending(ILogger logger, long screenId, bool sending);

    [LoggerMessage(EventId = 1427, Level = LogLevel.Information, Message = "Screen {screenId} is on the network at {width}x{height}.")]
    public static partial void SourceOpened(ILogger logger, long screenId, int width, int height);

    /// <summary>
    /// Only the screen id is logged; the new name itself is not part of the entry.
    /// </summary>
    [LoggerMessage(EventId = 1428, Level = LogLevel.Information, Message = "Screen {screenId} is announced under a new name.")]
    public static partial void SourceRenamed(ILogger logger, long screenId);

    [LoggerMessage(EventId = 1429, Level = LogLevel.Information, Message = "Screen {screenId} is no longer on the network.")]
    public static partial void SourceClosed(ILogger logger, long screenId);

    /// <summary>
    /// NdiQuality comes from Miletec.Core.Output, which is why that namespace is imported.
    /// </summary>
    [LoggerMessage(EventId = 1430, Level = LogLevel.Information, Message = "Screen {screenId} now sends at {quality}.")]
    public static partial void SourceQuality(ILogger logger, long screenId, NdiQuality quality);

    [LoggerMessage(EventId = 1431, Level = LogLevel.Information, Message = "Outputs closed for good: {displayCount} display(s) and {sourceCount} network source(s) taken down.")]
    public static partial void OutputsShutDown(ILogger logger, int displayCount, int sourceCount);

    // A failure in one screen's own work. The other screens keep their picture;
    // this is the line that says a single one did not get it.
    [LoggerMessage(EventId = 1432, Level = LogLevel.Error, Message = "Screen {screenId} could not be given its picture; the other screens carry on.")]
    public static partial void ScreenFailed(ILogger logger, long screenId, Exception exception);

    [LoggerMessage(EventId = 1433, Level = LogLevel.Information, Message = "The screens' designs were read again after a failure; every screen is current.")]
    public static partial void OutputRecovered(ILogger logger);

    /// <summary>
    /// Logged at Warning, so the entry still passes a filter that drops the Information entries.
    /// </summary>
    [LoggerMessage(EventId = 1434, Level = LogLevel.Warning, Message = "Screen {screenId}'s display now reports {health}.")]
    public static partial void ScreenHealth(ILogger logger, long screenId, DisplayHealth health);
}
