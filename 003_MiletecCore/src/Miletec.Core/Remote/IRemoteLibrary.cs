/*
 * Gathers the phone remote's reads of the song library, the playlists, the Tanglish table and a
 * Bible library with its word index. Every read here is asynchronous and can be cancelled.
 */
using Miletec.Core.Bible;
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using Miletec.Core.Songs;

namespace Miletec.Core.Remote;

/// <summary>What the phone remote reads of the library.</summary>
public interface IRemoteLibrary
{
    Task<SongPage> SearchSongsAsync(SongQuery query, int count, CancellationToken cancellationToken);

    /// <summary>
    /// May answer null instead of a song.
    /// </summary>
    Task<Song?> FindSongAsync(long id, CancellationToken cancellationToken);

    Task<IReadOnlyList<Playlist>> PlaylistsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<SongListItem>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken);

    Task<TanglishTable> TanglishAsync(CancellationToken cancellationToken);

    Task<IBibleLibrary> BibleAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other reads, the word index comes wrapped in a Result, so a failure comes back as
    /// a value.
    /// </summary>
    Task<Result<BibleWordIndex>> BibleWordsAsync(CancellationToken cancellationToken);
}
