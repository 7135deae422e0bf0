/*
 * Defines the song library's log lines as ILogger extension methods whose bodies the
 * Microsoft.Extensions.Logging source generator writes from each LoggerMessage attribute. Each
 * attribute fixes an event id, a level and a message template. The generator binds every brace
 * hole in a template to the method parameter of the same name, so renaming one side alone breaks
 * the build. Every event id here is distinct, though the file's order does not follow the ids.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure;

/// <summary>
/// The song library's log lines. The names the wording asks for are part of the shape.
/// </summary>
internal static partial class LogMessages
{
    /// <summary>
    /// Songs use ids from 1300, playlists from 1310, screens from 1320, canvas widgets from 1330,
    /// settings and language from 1333, and library opening checks from 1352.
    /// </summary>
    [LoggerMessage(EventId = 1300, Level = LogLevel.Information,
        Message = "Song library schema ready at version {schemaVersion}.")]
    public static partial void LogSchemaReady(this ILogger logger, int schemaVersion);

    [LoggerMessage(EventId = 1301, Level = LogLevel.Information,
        Message = "Song {songId} added to the library.")]
    public static partial void LogSongAdded(this ILogger logger, long songId);

    /// <summary>
    /// The template has no hole for the Exception parameter, so the generator attaches it to the
    /// entry as its exception rather than printing it in the wording.
    /// </summary>
    [LoggerMessage(EventId = 1302, Level = LogLevel.Error,
        Message = "Saving a song failed.")]
    public static partial void LogSongSaveFailed(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1304, Level = LogLevel.Information,
        Message = "Song {songId} updated.")]
    public static partial void LogSongUpdated(this ILogger logger, long songId);

    [LoggerMessage(EventId = 1305, Level = LogLevel.Information,
        Message = "Song {songId} deleted from the library.")]
    public static partial void LogSongDeleted(this ILogger logger, long songId);

    [LoggerMessage(EventId = 1310, Level = LogLevel.Information,
        Message = "Playlist {playlistId} created.")]
    public static partial void LogPlaylistCreated(this ILogger logger, long playlistId);

    [LoggerMessage(EventId = 1311, Level = LogLevel.Information,
        Message = "Playlist {playlistId} deleted.")]
    public static partial void LogPlaylistDeleted(this ILogger logger, long playlistId);

    /// <summary>
    /// Holes are matched by name, not position, so the signature can put playlistId first while the
    /// wording names songId first.
    /// </summary>
    [LoggerMessage(EventId = 1312, Level = LogLevel.Information,
        Message = "Song {songId} added to playlist {playlistId}.")]
    public static partial void LogSongAddedToPlaylist(this ILogger logger, long playlistId, long songId);

    [LoggerMessage(EventId = 1313, Level = LogLevel.Error,
        Message = "Saving a playlist change failed.")]
    public static partial void LogPlaylistChangeSaveFailed(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1320, Level = LogLevel.Information,
        Message = "Screen {screenId} created.")]
    public static partial void LogScreenCreated(this ILogger logger, long screenId);

    [LoggerMessage(EventId = 1321, Level = LogLevel.Information,
        Message = "Screen {screenId} deleted.")]
    public static partial void LogScreenDeleted(this ILogger logger, long screenId);

    [LoggerMessage(EventId = 1322, Level = LogLevel.Error,
        Message = "Saving a screen change failed.")]
    public static partial void LogScreenChangeSaveFailed(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1323, Level = LogLevel.Information,
        Message = "Screen {screenId} background changed.")]
    public static partial void LogScreenBackgroundChanged(this ILogger logger, long screenId);

    /// <summary>
    /// The bool appears as its text form, so a true value reads "assigned: True".
    /// </summary>
    [LoggerMessage(EventId = 1324, Level = LogLevel.Information,
        Message = "Screen {screenId} display assignment changed; assigned: {isAssigned}.")]
    public static partial void LogScreenAssignmentChanged(this ILogger logger, long screenId, bool isAssigned);

    /// <summary>
    /// The wording adds the percent sign, so callers pass the number itself, for example 5 rather
    /// than 0.05, to read "5% from the edges".
    /// </summary>
    [LoggerMessage(EventId = 1326, Level = LogLevel.Information,
        Message = "Screen {screenId} keeps its words {percent}% from the edges.")]
    public static partial void LogScreenEdgeMargin(this ILogger logger, long screenId, double percent);

    /// <summary>
    /// Id 1325 is declared after 1326, and ids are looked up by value, so the order in the file has
    /// no effect.
    /// </summary>
    [LoggerMessage(EventId = 1325, Level = LogLevel.Information,
        Message = "{count} ready-made screens created on a first start.")]
    public static partial void LogReadyMadeScreensCreated(this ILogger logger, int count);

    [LoggerMessage(EventId = 1330, Level = LogLevel.Information,
        Message = "Widget {widgetId} placed on screen {screenId}.")]
    public static partial void LogWidgetPlaced(this ILogger logger, long widgetId, long screenId);

    [LoggerMessage(EventId = 1331, Level = LogLevel.Information,
        Message = "Widget removed from screen {screenId}.")]
    public static partial void LogWidgetRemoved(this ILogger logger, long screenId);

    [LoggerMessage(EventId = 1332, Level = LogLevel.Error,
        Message = "Saving a canvas change failed.")]
    public static partial void LogCanvasChangeSaveFailed(this ILogger logger, Exception exception);

    /// <summary>
    /// This Warning belongs to the song ids even though it is declared here among later groups. The
    /// caller passes both the page size and its elapsed time.
    /// </summary>
    [LoggerMessage(EventId = 1303, Level = LogLevel.Warning,
        Message = "Song page of {rowCount} rows took {elapsedMilliseconds} ms, which is slower than expected.")]
    public static partial void LogSongPageSlow(this ILogger logger, int rowCount, long elapsedMilliseconds);

    [LoggerMessage(EventId = 1333, Level = LogLevel.Error,
        Message = "Saving a global setting failed.")]
    public static partial void LogGlobalSettingSaveFailed(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1334, Level = LogLevel.Information,
        Message = "The Tanglish table was saved with {ruleCount} lines.")]
    public static partial void LogTanglishTableSaved(this ILogger logger, int ruleCount);

    /// <summary>
    /// Without parameters the entry carries only its fixed wording and event id, with no detail on
    /// why the saved table could not be read.
    /// </summary>
    [LoggerMessage(EventId = 1335, Level = LogLevel.Warning,
        Message = "The saved Tanglish table could not be read; the default table is used.")]
    public static partial void LogTanglishTableUnreadable(this ILogger logger);

    /// <summary>
    /// The library read failure is an Error and carries its exception, while the unreadable table
    /// at 1335 is a Warning without one.
    /// </summary>
    [LoggerMessage(EventId = 1336, Level = LogLevel.Error,
        Message = "The Tanglish table could not be read from the library; the default table is used.")]
    public static partial void LogTanglishLibraryReadFailed(this ILogger logger, Exception exception);

    /// <summary>
    /// At Debug level this line is usually filtered out, and the generated method checks whether
    /// the level is enabled before it builds the message.
    /// </summary>
    [LoggerMessage(EventId = 1327, Level = LogLevel.Debug,
        Message = "A still picture of an imported video could not be kept; it will be made again when needed.")]
    public static partial void LogStillPictureNotKept(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 1337, Level = LogLevel.Information,
        Message = "Miletec is shown in {language}.")]
    public static partial void LogLanguageShown(this ILogger logger, string language);

    [LoggerMessage(EventId = 1338, Level = LogLevel.Information,
        Message = "{language} was chosen for the next start.")]
    public static partial void LogLanguageChosen(this ILogger logger, string language);

    /// <summary>
    /// The exception goes with a Warning, since the code falls back to English and keeps running.
    /// </summary>
    [LoggerMessage(EventId = 1339, Level = LogLevel.Warning,
        Message = "The stored language names nothing Miletec has, or could not be read; English is used.")]
    public static partial void LogStoredLanguageFallback(this ILogger logger, Exception exception);

    /// <summary>
    /// Critical is used because the library is left unopened. Both found and known are schema
    /// numbers, so a file at 9 with a build knowing 7 logs both values.
    /// </summary>
    [LoggerMessage(EventId = 1352, Level = LogLevel.Critical,
        Message = "The library is at schema {found}, newer than this build's {known}; it was not opened or changed.")]
    public static partial void LogLibrarySchemaTooNew(this ILogger logger, int found, int known);

    [LoggerMessage(EventId = 1353, Level = LogLevel.Critical,
        Message = "The library file failed SQLite's own check and was not opened.")]
    public static partial void LogLibraryCheckFailed(this ILogger logger, Exception exception);

    /// <summary>
    /// Unlike the failed check at 1353, this one is a Warning: starting goes on without the check's
    /// result.
    /// </summary>
    [LoggerMessage(EventId = 1354, Level = LogLevel.Warning,
        Message = "The library check did not finish; Miletec starts without its answer.")]
    public static partial void LogLibraryCheckUnfinished(this ILogger logger, Exception exception);
}
