/*
 * Declares source-generated log methods with event ids 2700 to 2702 for reporting release feed
 * outcomes; each takes the caller's ILogger, so the log category comes from the caller.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure;

internal static partial class ReleaseFeedLog
{
    [LoggerMessage(2700, LogLevel.Warning, "The release feed answered {status}.")]
    public static partial void LogFeedStatusWarning(ILogger logger, int status);

    [LoggerMessage(2701, LogLevel.Information, "The release feed could not be reached.")]
    public static partial void LogFeedUnreachable(ILogger logger);

    /// <summary>
    /// The version is nullable, so a release without one can still be reported.
    /// </summary>
    [LoggerMessage(2702, LogLevel.Warning, "The published release could not be understood, so it was ignored: {version}.")]
    public static partial void LogUnreadableReleaseWarning(ILogger logger, string? version);
}
