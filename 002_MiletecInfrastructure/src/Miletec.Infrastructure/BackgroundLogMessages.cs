/*
 * Declares log methods for importing, refusing, storing and deleting backgrounds and their
 * categories. The Microsoft.Extensions.Logging source generator writes each partial body from its
 * LoggerMessage attribute, and that body skips formatting when the level is disabled. Callers pass
 * in their own ILogger, and each placeholder in a template is filled from the parameter with the
 * same name.
 */
using Microsoft.Extensions.Logging;
using Miletec.Core.Backgrounds;

namespace Miletec.Infrastructure;

internal static partial class BackgroundLogMessages
{
    [LoggerMessage(EventId = 1340, Level = LogLevel.Information,
        Message = "Imported a {mediaKind} background of {sizeBytes} bytes.")]
    public static partial void LogImportedBackground(ILogger logger, BackgroundKind mediaKind, long sizeBytes);

    /// <summary>
    /// Logged as a warning rather than an error, and only the claimed kind is recorded, not the
    /// detected one.
    /// </summary>
    [LoggerMessage(EventId = 1341, Level = LogLevel.Warning,
        Message = "A file claiming to be a {mediaKind} was refused: its contents say otherwise.")]
    public static partial void LogRefusedBackgroundFile(ILogger logger, BackgroundKind mediaKind);

    /// <summary>
    /// An Exception parameter with no matching placeholder is attached to the entry as its
    /// exception, so the stack trace stays out of the message text.
    /// </summary>
    [LoggerMessage(EventId = 1342, Level = LogLevel.Error,
        Message = "Importing a background failed.")]
    public static partial void LogImportFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1343, Level = LogLevel.Warning,
        Message = "A stored background file could not be deleted.")]
    public static partial void LogStoredFileDeleteFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1344, Level = LogLevel.Information,
        Message = "Background category {categoryId} created.")]
    public static partial void LogCategoryCreated(ILogger logger, long categoryId);

    [LoggerMessage(EventId = 1345, Level = LogLevel.Information,
        Message = "Background category {categoryId} deleted with {itemCount} backgrounds.")]
    public static partial void LogCategoryDeleted(ILogger logger, long categoryId, int itemCount);

    /// <summary>
    /// Placeholders bind by name rather than position, so {itemId} comes first in the text and
    /// still takes the third argument, even though categoryId is listed first.
    /// </summary>
    [LoggerMessage(EventId = 1346, Level = LogLevel.Information,
        Message = "Background {itemId} added to category {categoryId}.")]
    public static partial void LogBackgroundAddedToCategory(ILogger logger, long categoryId, long itemId);

    [LoggerMessage(EventId = 1347, Level = LogLevel.Information,
        Message = "Background {itemId} deleted.")]
    public static partial void LogBackgroundDeleted(ILogger logger, long itemId);

    [LoggerMessage(EventId = 1348, Level = LogLevel.Error,
        Message = "Saving a background change failed.")]
    public static partial void LogChangeSaveFailed(ILogger logger, Exception exception);

    /// <summary>
    /// Event IDs here share one numbering range with BrandLogMessages, which uses 1355 and 1357 to
    /// 1359, so a new ID must avoid those as well as this file's own.
    /// </summary>
    [LoggerMessage(EventId = 1356, Level = LogLevel.Information,
        Message = "Files an earlier delete could not remove: {deleted} deleted now, {kept} still in use and kept for the next start.")]
    public static partial void LogPendingDeletesKept(ILogger logger, int deleted, int kept);

    [LoggerMessage(EventId = 1349, Level = LogLevel.Information,
        Message = "A background file was not taken: {code}.")]
    public static partial void LogBackgroundNotTaken(ILogger logger, string code);
}
