/*
 * Declares the media library's log entries as partial methods that the logging source generator
 * implements, each with a fixed EventId and level. Callers pass an ILogger plus the values named
 * in the message template. Exception parameters are attached to the entry rather than written into
 * the message text.
 */
using Microsoft.Extensions.Logging;

using Miletec.Core.MediaLibrary;

namespace Miletec.Infrastructure;

/// <summary>Log messages of the media library, EventIds 1440-1448. A refused file is informational, not a warning.</summary>
internal static partial class MediaLibraryLog
{
    /// <summary>
    /// Each template placeholder binds to the method parameter of the same name, so the two names
    /// must keep matching.
    /// </summary>
    [LoggerMessage(EventId = 1440, Level = LogLevel.Information,
        Message = "A {mediaKind} of {bytes} bytes was added to the media library.")]
    public static partial void LogFileAdded(ILogger logger, MediaKind mediaKind, long bytes);

    /// <summary>
    /// Only the refusal code is logged, not the file or its name.
    /// </summary>
    [LoggerMessage(EventId = 1441, Level = LogLevel.Information,
        Message = "A file offered to the media library was refused ({code}).")]
    public static partial void LogFileRefused(ILogger logger, string code);

    [LoggerMessage(EventId = 1442, Level = LogLevel.Warning, Message = "Copying a file into the media library failed.")]
    public static partial void LogCopyFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1443, Level = LogLevel.Warning,
        Message = "A media library file could not be deleted; it is retried later.")]
    public static partial void LogDeleteDeferred(ILogger logger, Exception exception);

    /// <summary>
    /// Unlike the other exception-carrying entries, this one logs at Information.
    /// </summary>
    [LoggerMessage(EventId = 1444, Level = LogLevel.Information,
        Message = "A still picture of a media library video could not be kept.")]
    public static partial void LogStillPictureNotKept(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1445, Level = LogLevel.Information, Message = "Media library category {categoryId} created.")]
    public static partial void LogCategoryCreated(ILogger logger, long categoryId);

    /// <summary>
    /// The count is an int file count, unlike the long byte count above.
    /// </summary>
    [LoggerMessage(EventId = 1446, Level = LogLevel.Information,
        Message = "Media library category {categoryId} deleted with {count} files.")]
    public static partial void LogCategoryDeleted(ILogger logger, long categoryId, int count);

    [LoggerMessage(EventId = 1447, Level = LogLevel.Warning, Message = "A media library change could not be saved.")]
    public static partial void LogChangeSaveFailed(ILogger logger, Exception exception);

    /// <summary>
    /// No row identifier is logged, so repeated skips produce identical entries.
    /// </summary>
    [LoggerMessage(EventId = 1448, Level = LogLevel.Warning,
        Message = "A media library row with an unknown kind was skipped.")]
    public static partial void LogUnknownKindSkipped(ILogger logger);
}
