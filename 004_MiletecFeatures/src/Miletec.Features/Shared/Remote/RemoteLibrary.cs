/*
 * Implements IRemoteLibrary by forwarding each call to one of five injected stores: songs,
 * playlists, the Tanglish table, the Bible shelf, or the Bible word search. It holds no state of
 * its own beyond those stores. The only thing it changes is the song search count, which it
 * clamps.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Miletec.Core.Bible;
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;
using Miletec.Core.Songs;

namespace Miletec.Features.Shared.Remote;

/// <summary>
/// The settled surfaces the remote reaches — the same songs, playlists, Tanglish table, and Bible the
/// main window uses, reached through the repositories and bridge rather than through any window's
/// view state.
/// </summary>
public sealed class RemoteLibrary : IRemoteLibrary
{
    private readonly ISongRepository _songs;
    private readonly IPlaylistRepository _playlists;
    private readonly ITanglishTableStore _tanglish;
    private readonly IBibleShelf _bible;
    private readonly IBibleWordSearch _words;

    /// <summary>
    /// Each store is required; a null argument throws at construction, so the forwarding methods
    /// never meet a missing store.
    /// </summary>
    public RemoteLibrary(ISongRepository songs, IPlaylistRepository playlists, ITanglishTableStore tanglish, IBibleShelf bible, IBibleWordSearch words)
    {
        _songs = songs ?? throw new System.ArgumentNullException(nameof(songs));
        _playlists = playlists ?? throw new System.ArgumentNullException(nameof(playlists));
        _tanglish = tanglish ?? throw new System.ArgumentNullException(nameof(tanglish));
        _bible = bible ?? throw new System.ArgumentNullException(nameof(bible));
        _words = words ?? throw new System.ArgumentNullException(nameof(words));
    }

    /// <summary>
    /// The search always reads the first page (no cursor), and the count is clamped to 1–500. For
    /// example, 40 stays 40, 0 becomes 1, and 1000 becomes 500.
    /// </summary>
    public Task<SongPage> SearchSongsAsync(SongQuery query, int count, CancellationToken cancellationToken) =>
        _songs.ListTitlesAsync(query, cursor: null, System.Math.Clamp(count, 1, 500), cancellationToken);

    public Task<Song?> FindSongAsync(long id, CancellationToken cancellationToken) =>
        _songs.FindAsync(id, cancellationToken);

    public Task<IReadOnlyList<Playlist>> PlaylistsAsync(CancellationToken cancellationToken) =>
        _playlists.ListAsync(cancellationToken);

    public Task<IReadOnlyList<SongListItem>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken) =>
        _playlists.ListSongsAsync(playlistId, cancellationToken);

    public Task<TanglishTable> TanglishAsync(CancellationToken cancellationToken) => _tanglish.GetAsync(cancellationToken);

    /// <summary>
    /// The current Bible library is asked for on every call rather than kept in a field.
    /// </summary>
    public Task<IBibleLibrary> BibleAsync(CancellationToken cancellationToken) => _bible.GetCurrentAsync(cancellationToken);

    /// <summary>
    /// The word index comes back as a Result, so callers test for failure instead of catching.
    /// </summary>
    public Task<Result<BibleWordIndex>> BibleWordsAsync(CancellationToken cancellationToken) => _words.GetAsync(cancellationToken);
}
