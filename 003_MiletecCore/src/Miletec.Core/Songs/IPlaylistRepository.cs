/*
 * Declares how playlists are stored. Playlists are listed, created, renamed and deleted by id, and
 * songs are added or removed by song id. Each write returns a Result, and creation's Result
 * carries the new playlist's id.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>The playlists.</summary>
public interface IPlaylistRepository
{
    Task<IReadOnlyList<Playlist>> ListAsync(CancellationToken cancellationToken);

    Task<Result<long>> CreateAsync(string name, CancellationToken cancellationToken);

    Task<Result> RenameAsync(long playlistId, string name, CancellationToken cancellationToken);

    Task<Result> DeleteAsync(long playlistId, CancellationToken cancellationToken);

    Task<IReadOnlyList<SongListItem>> ListSongsAsync(long playlistId, CancellationToken cancellationToken);

    Task<Result> AddSongAsync(long playlistId, long songId, CancellationToken cancellationToken);

    Task<Result> RemoveSongAsync(long playlistId, long songId, CancellationToken cancellationToken);
}
