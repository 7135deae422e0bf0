/*
 * Gathers what the phone remote can read and do: search songs and browse playlists, look through
 * Bible books, chapters and verse searches, and put a song slide or a verse on screen. Each call
 * that changes the screen answers with a RemoteView, and ViewChanged is raised when the screen
 * changes by any other route.
 */
namespace Miletec.Core.Remote;

/// <summary>What the phone remote can see and do.</summary>
public interface IRemoteControlSurface
{
    /// <summary>Raised when what is on screen changes.</summary>
    event EventHandler? ViewChanged;

    Task<RemoteView> ViewAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<RemoteSong>> SearchAsync(string text, CancellationToken cancellationToken);

    Task<IReadOnlyList<RemotePlaylist>> PlaylistsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<RemoteSong>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken);

    /// <summary>
    /// Picks a song by id, and one of its slides by number.
    /// </summary>
    Task<RemoteView> PresentAsync(long songId, int slideNumber, CancellationToken cancellationToken);

    /// <summary>
    /// Moves by a RemoteStep, whereas SlideAsync jumps straight to a slide by number.
    /// </summary>
    Task<RemoteView> StepAsync(RemoteStep step, CancellationToken cancellationToken);

    Task<RemoteView> SlideAsync(int number, CancellationToken cancellationToken);

    Task<IReadOnlyList<RemoteBook>> BooksAsync(CancellationToken cancellationToken);

    Task<RemoteFind> FindAsync(string text, CancellationToken cancellationToken);

    Task<RemoteVerses> SearchVersesAsync(string text, CancellationToken cancellationToken);

    /// <summary>
    /// May answer null instead of a chapter.
    /// </summary>
    Task<RemoteChapter?> ChapterAsync(int book, int chapter, CancellationToken cancellationToken);

    /// <summary>
    /// Addresses a verse by book, chapter and verse numbers, the same way ChapterAsync does.
    /// </summary>
    Task<RemoteView> PresentVerseAsync(int book, int chapter, int verse, CancellationToken cancellationToken);
}
