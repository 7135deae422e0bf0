using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Miletec.Core.Bible;
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using Miletec.Core.Songs;

namespace Miletec.Features.Shared.Remote;

/// <summary>
/// What the remote reads: the songs, playlists, Tanglish table and Bible the main window uses.
/// </summary>
public interface IRemoteLibrary
{
    /// <summary>The first <paramref name="count"/> titles that match <paramref name="query"/>.</summary>
    Task<SongPage> SearchSongsAsync(SongQuery query, int count, CancellationToken cancellationToken);

    /// <summary>The song with <paramref name="id"/>, or <c>null</c> when there is none.</summary>
    Task<Song?> FindSongAsync(long id, CancellationToken cancellationToken);

    /// <summary>Every playlist.</summary>
    Task<IReadOnlyList<Playlist>> PlaylistsAsync(CancellationToken cancellationToken);

    /// <summary>The songs of one playlist, in its order.</summary>
    Task<IReadOnlyList<SongListItem>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken);

    /// <summary>The Tanglish table searches are typed through.</summary>
    Task<TanglishTable> TanglishAsync(CancellationToken cancellationToken);

    /// <summary>The Bible the operator has chosen.</summary>
    Task<IBibleLibrary> BibleAsync(CancellationToken cancellationToken);

    /// <summary>The word index of the chosen Bible.</summary>
    Task<Result<BibleWordIndex>> BibleWordsAsync(CancellationToken cancellationToken);
}
