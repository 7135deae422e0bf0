/*
 * Logging methods for opening, verifying and indexing a Bible and for choosing a translation, with
 * event ids from 1390 to 1399. Each LoggerMessage attribute makes the logging source generator
 * write the body of its partial method, filling each placeholder from the parameter of the same
 * name.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure;

internal static partial class BibleLogMessages
{
    /// <summary>
    /// Reports the book and chapter counts and the open time in milliseconds after verification
    /// passes.
    /// </summary>
    [LoggerMessage(
        EventId = 1390,
        Level = LogLevel.Information,
        Message = "Bible {translation} opened: {bookCount} books, {chapterCount} chapters, verified, in {elapsedMilliseconds} ms.")]
    public static partial void LogBibleOpened(ILogger logger, string translation, int bookCount, int chapterCount, long elapsedMilliseconds);

    [LoggerMessage(
        EventId = 1391,
        Level = LogLevel.Error,
        Message = "Bible {translation} is not installed beside the application.")]
    public static partial void LogBibleNotInstalled(ILogger logger, string translation);

    /// <summary>
    /// Critical, since a refused Bible is not read; check names the verification that failed.
    /// </summary>
    [LoggerMessage(
        EventId = 1392,
        Level = LogLevel.Critical,
        Message = "Bible {translation} was refused and will not be read: {check} check failed.")]
    public static partial void LogBibleRefused(ILogger logger, string translation, string check);

    /// <summary>
    /// Reports the entry and term counts and the build time of the in-memory index.
    /// </summary>
    [LoggerMessage(
        EventId = 1394,
        Level = LogLevel.Information,
        Message = "The {translation} word index was built in memory: {entryCount} entries, {termCount} terms, in {elapsedMilliseconds} ms.")]
    public static partial void LogWordIndexBuilt(ILogger logger, string translation, int entryCount, int termCount, long elapsedMilliseconds);

    [LoggerMessage(
        EventId = 1396,
        Level = LogLevel.Information,
        Message = "Bible {translation} chosen.")]
    public static partial void LogBibleChosen(ILogger logger, string translation);

    /// <summary>
    /// A warning rather than an error, because the choice still applies for this session.
    /// </summary>
    [LoggerMessage(
        EventId = 1397,
        Level = LogLevel.Warning,
        Message = "Bible {translation} was chosen but the choice could not be remembered.")]
    public static partial void LogChoiceNotRemembered(ILogger logger, string translation);

    /// <summary>
    /// Takes the exception so the logger records it with the message; the translation is the one
    /// then in use.
    /// </summary>
    [LoggerMessage(
        EventId = 1398,
        Level = LogLevel.Error,
        Message = "The Bible choice could not be read or kept; {translation} is used.")]
    public static partial void LogChoiceReadFailed(ILogger logger, string translation, Exception exception);

    /// <summary>
    /// Has no parameters, because the stored code matches no installed translation.
    /// </summary>
    [LoggerMessage(
        EventId = 1399,
        Level = LogLevel.Warning,
        Message = "The stored Bible choice names no installed translation; the first one is used.")]
    public static partial void LogStoredChoiceUnknown(ILogger logger);

    /// <summary>
    /// Carries no translation name, only the exception.
    /// </summary>
    [LoggerMessage(
        EventId = 1395,
        Level = LogLevel.Error,
        Message = "The Bible word index could not be built.")]
    public static partial void LogWordIndexFailed(ILogger logger, Exception exception);

    /// <summary>
    /// Records the exception with the translation that could not be read.
    /// </summary>
    [LoggerMessage(
        EventId = 1393,
        Level = LogLevel.Error,
        Message = "Bible {translation} could not be read.")]
    public static partial void LogBibleReadFailed(ILogger logger, string translation, Exception exception);
}
