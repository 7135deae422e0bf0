/*
 * Builds the RemoteLibrary the phone reads over real SQLite song and playlist repositories in a
 * temporary library, plus a Bible shelf, the Tanglish table store and the word search. It then
 * checks that a Latin-letter query finds a Tamil title, that a page size of zero still returns a
 * page, and that songs, playlists and playlist songs are read back by id.
 */
using Miletec.Core.Songs;
using Miletec.Features.Shared.Remote;
using Miletec.Infrastructure.Bible;
using Miletec.Infrastructure.Storage;
using Miletec.Infrastructure.Storage.Sqlite;
using Miletec.Tests.Infrastructure;

namespace Miletec.Tests.Features;

/// <summary>What the phone reads: the songs and playlists the main window stores, searched in Tanglish.</summary>
public sealed class RemoteLibraryTests
{
    private static CancellationToken None => CancellationToken.None;

    [Fact]
    public async Task The_phone_searches_finds_and_lists_the_songs_and_playlists_of_the_library()
    {
        using var library = new TempLibrary();
        var songs = new SqliteSongRepository(library.Database, library.Clock, TempLibrary.Log<SqliteSongRepository>());
        var playlists = new SqlitePlaylistRepository(library.Database, library.Clock, TempLibrary.Log<SqlitePlaylistRepository>());
        using var bible = new SqliteBibleLibrary(BibleSources.TamilBsi(library.Root), TempLibrary.Log<SqliteBibleLibrary>());
        using var shelf = new BibleShelf([bible], library.Settings, TempLibrary.Log<BibleShelf>());
        var remote = new RemoteLibrary(
            songs,
            playlists,
            new TanglishTableStore(library.Settings, TempLibrary.Log<TanglishTableStore>()),
            shelf,
            new BibleWordSearch(shelf, TempLibrary.Log<BibleWordSearch>()));

        var tamil = (await songs.AddAsync(new SongDraft("இயேசு என் நேசர்", "அவர் என் மேய்ப்பர்", null, null, null, null), None)).Value;
        await songs.AddAsync(new SongDraft("Amazing Grace", "How sweet the sound", null, null, null, null), None);
        var sunday = (await playlists.CreateAsync("Sunday", None)).Value;
        await playlists.AddSongAsync(sunday, tamil, None);

        // The table comes through the remote itself, so SongQuery.Parse matches "yesu nesar"
        // against the Tamil title using the same mapping the phone will use.
        var tanglish = await remote.TanglishAsync(None);
        var found = await remote.SearchSongsAsync(SongQuery.Parse("yesu nesar", tanglish), 40, None);
        // Only the Tamil song matches; Amazing Grace is left out.
        Assert.Equal([tamil], found.Items.Select(song => song.Id));

        // A page is never empty by asking for none: the phone gets at least one title and knows there are more.
        var first = await remote.SearchSongsAsync(SongQuery.All, 0, None);
        // There are two songs and the page holds one, so HasMore is true.
        Assert.Single(first.Items);
        Assert.True(first.HasMore);

        Assert.Equal("அவர் என் மேய்ப்பர்", (await remote.FindSongAsync(tamil, None))!.Lyrics);
        // An id beyond any stored song gives null rather than a failure.
        Assert.Null(await remote.FindSongAsync(tamil + 100, None));
        // The count of 1 is the Tamil song added to Sunday above.
        Assert.Equal(("Sunday", 1), ((await remote.PlaylistsAsync(None)).Single().Name, (await remote.PlaylistsAsync(None)).Single().SongCount));
        Assert.Equal([tamil], (await remote.PlaylistSongsAsync(sunday, None)).Select(song => song.Id));
    }
}
