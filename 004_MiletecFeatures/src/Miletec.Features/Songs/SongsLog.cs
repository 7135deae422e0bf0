/*
 * Defines the songs feature's log events as partial methods that the logging source generator
 * fills in, each with a fixed event id, level and message template. Callers pass a logger plus
 * ids, counts or a reason code. The generated body checks whether the level is enabled before it
 * formats anything, so a call at a disabled level does no message work. Event ids fall in the 2200
 * range and are not listed in numeric order.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Songs;

/// <summary>
/// Structured log events of the songs feature — logs only,
/// never the UI. Song contents are user data, never logged —
/// events log ids and counts alone.
/// </summary>
internal static partial class SongsLog
{
    /// <summary>
    /// Placeholders bind to parameters by name, not by position. For example, PageLoaded(logger,
    /// 50, 150, 1200) writes "Loaded 50 song titles; 150 of 1200 now in view." At Debug level, this
    /// per-page event is dropped wherever the minimum level is set above Debug.
    /// </summary>
    [LoggerMessage(EventId = 2200, Level = LogLevel.Debug,
        Message = "Loaded {pageRowCount} song titles; {loadedRowCount} of {totalRowCount} now in view.")]
    public static partial void PageLoaded(
        ILogger logger, int pageRowCount, int loadedRowCount, long totalRowCount);

    /// <summary>
    /// The exception parameter has no placeholder. The generator hands it to the logger as the
    /// entry's exception, so the stack trace stays separate from the message text.
    /// </summary>
    [LoggerMessage(EventId = 2201, Level = LogLevel.Error,
        Message = "Reading the song library failed.")]
    public static partial void LibraryFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2202, Level = LogLevel.Information,
        Message = "Song {songId} saved from the new-song dialog.")]
    public static partial void SongSaved(ILogger logger, long songId);

    /// <summary>
    /// reasonCode is written into the message exactly as passed, so it must stay a short code and
    /// never carry song text, in keeping with the class rule that contents are not logged.
    /// </summary>
    [LoggerMessage(EventId = 2203, Level = LogLevel.Warning,
        Message = "Saving a new song was refused: {reasonCode}.")]
    public static partial void SongRefused(ILogger logger, string reasonCode);

    [LoggerMessage(EventId = 2204, Level = LogLevel.Error,
        Message = "Loading song {songId} failed.")]
    public static partial void SongLoadFailed(ILogger logger, long songId, Exception exception);

    [LoggerMessage(EventId = 2210, Level = LogLevel.Information,
        Message = "Song {songId} edited.")]
    public static partial void SongEdited(ILogger logger, long songId);

    [LoggerMessage(EventId = 2211, Level = LogLevel.Information,
        Message = "Song {songId} deleted from the workspace.")]
    public static partial void SongDeleted(ILogger logger, long songId);

    [LoggerMessage(EventId = 2212, Level = LogLevel.Information,
        Message = "Playlist {playlistId} created from the workspace.")]
    public static partial void PlaylistCreated(ILogger logger, long playlistId);

    /// <summary>
    /// The parameters come as playlist then song, while the template names song first. Binding by
    /// name makes this order harmless, but renaming a parameter without renaming its placeholder
    /// leaves a placeholder with no matching argument, which the generator reports.
    /// </summary>
    [LoggerMessage(EventId = 2213, Level = LogLevel.Information,
        Message = "Song {songId} added to playlist {playlistId}.")]
    public static partial void SongAddedToPlaylist(ILogger logger, long playlistId, long songId);

    [LoggerMessage(EventId = 2214, Level = LogLevel.Warning,
        Message = "Adding a song to a playlist was refused: {reasonCode}.")]
    public static partial void PlaylistAddRefused(ILogger logger, string reasonCode);

    [LoggerMessage(EventId = 2216, Level = LogLevel.Information,
        Message = "Playlist {playlistId} renamed.")]
    public static partial void PlaylistRenamed(ILogger logger, long playlistId);

    [LoggerMessage(EventId = 2217, Level = LogLevel.Information,
        Message = "Playlist {playlistId} deleted from the workspace.")]
    public static partial void PlaylistRemoved(ILogger logger, long playlistId);

    [LoggerMessage(EventId = 2218, Level = LogLevel.Information,
        Message = "Song {songId} removed from playlist {playlistId}.")]
    public static partial void SongRemovedFromPlaylist(ILogger logger, long playlistId, long songId);

    /// <summary>
    /// This method uses id 2215 but sits after 2218. Log filters see only event ids, not file
    /// order, and each method keeps its own id so that filtering on one id catches exactly one
    /// event.
    /// </summary>
    [LoggerMessage(EventId = 2215, Level = LogLevel.Error,
        Message = "A playlist operation failed.")]
    public static partial void PlaylistsFailed(ILogger logger, Exception exception);

    /// <summary>
    /// slideNumber is logged as the caller passes it. Nothing here fixes whether slides count from
    /// zero or one.
    /// </summary>
    [LoggerMessage(EventId = 2221, Level = LogLevel.Information,
        Message = "Slide {slideNumber} of song {songId} edited.")]
    public static partial void SlideEdited(ILogger logger, long songId, int slideNumber);

    [LoggerMessage(EventId = 2222, Level = LogLevel.Information,
        Message = "Slide {slideNumber} of song {songId} duplicated.")]
    public static partial void SlideDuplicated(ILogger logger, long songId, int slideNumber);

    [LoggerMessage(EventId = 2225, Level = LogLevel.Information,
        Message = "Slide {slideNumber} of song {songId} deleted.")]
    public static partial void SlideDeleted(ILogger logger, long songId, int slideNumber);

    [LoggerMessage(EventId = 2223, Level = LogLevel.Warning,
        Message = "A slide change to song {songId} was refused: {reasonCode}.")]
    public static partial void SlideChangeRefused(ILogger logger, long songId, string reasonCode);

    [LoggerMessage(EventId = 2224, Level = LogLevel.Error,
        Message = "A slide change to song {songId} failed.")]
    public static partial void SlideChangeFailed(ILogger logger, long songId, Exception exception);

    [LoggerMessage(EventId = 2220, Level = LogLevel.Information,
        Message = "Slide {slideNumber} of song {songId} sent live.")]
    public static partial void SlideSentLive(ILogger logger, long songId, int slideNumber);

    /// <summary>
    /// This event has no parameters and no placeholders, so it carries only its id and fixed text.
    /// </summary>
    [LoggerMessage(EventId = 2206, Level = LogLevel.Information,
        Message = "New-song dialog requested.")]
    public static partial void AddSongRequested(ILogger logger);

    [LoggerMessage(EventId = 2207, Level = LogLevel.Information,
        Message = "The copied text was not used for a new song: {reasonCode}.")]
    public static partial void PasteRefused(ILogger logger, string reasonCode);

    [LoggerMessage(EventId = 2208, Level = LogLevel.Information,
        Message = "Song {songId} was sent to the screens as it was added.")]
    public static partial void NewSongShown(ILogger logger, long songId);

    /// <summary>
    /// Like the other failure events here, it logs at Error and passes the exception through. The
    /// message itself stays fixed text.
    /// </summary>
    [LoggerMessage(EventId = 2205, Level = LogLevel.Error,
        Message = "The new-song dialog failed.")]
    public static partial void AddSongFailed(ILogger logger, Exception exception);
}
