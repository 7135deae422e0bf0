/*
 * Declares source-generated log methods, event ids 2500 to 2506, for the overlay's category, media
 * and screen-background actions. Each takes the logger plus the ids or kind it reports, and the
 * last one records a failure with its exception.
 */
using System;

using Microsoft.Extensions.Logging;

using Miletec.Core.Backgrounds;

namespace Miletec.Features.Backgrounds;

/// <summary>Logging for the background library. Carries names and counts, never file contents.</summary>
internal static partial class BackgroundsLog
{
    /// <summary>
    /// The LoggerMessage generator writes each partial method's body and binds placeholders to
    /// parameters by name, so renaming a parameter means renaming its placeholder too.
    /// </summary>
    [LoggerMessage(EventId = 2500, Level = LogLevel.Information, Message = "Background category {categoryId} created from the overlay.")]
    public static partial void CategoryCreated(ILogger logger, long categoryId);

    [LoggerMessage(EventId = 2501, Level = LogLevel.Information, Message = "Background category {categoryId} deleted from the overlay.")]
    public static partial void CategoryDeleted(ILogger logger, long categoryId);

    /// <summary>
    /// The parameter order differs from the placeholder order, but binding by name still puts each
    /// value in its own slot.
    /// </summary>
    [LoggerMessage(EventId = 2502, Level = LogLevel.Information, Message = "Background {itemId} of kind {mediaKind} added to category {categoryId}.")]
    public static partial void MediaAdded(ILogger logger, long categoryId, long itemId, BackgroundKind mediaKind);

    [LoggerMessage(EventId = 2503, Level = LogLevel.Information, Message = "Background {itemId} deleted from the overlay.")]
    public static partial void MediaDeleted(ILogger logger, long itemId);

    [LoggerMessage(EventId = 2504, Level = LogLevel.Information, Message = "Screen {screenId} now uses background {itemId}.")]
    public static partial void BackgroundApplied(ILogger logger, long screenId, long itemId);

    [LoggerMessage(EventId = 2505, Level = LogLevel.Information, Message = "Screen {screenId} background cleared.")]
    public static partial void BackgroundCleared(ILogger logger, long screenId);

    /// <summary>
    /// The exception is attached to the log entry, not formatted into the message.
    /// </summary>
    [LoggerMessage(EventId = 2506, Level = LogLevel.Error, Message = "A background operation failed.")]
    public static partial void BackgroundsFailed(ILogger logger, Exception exception);
}
