using Miletec.Core.Language;
using Miletec.Core.Songs;
using Miletec.Infrastructure.Storage.Sqlite;

namespace Miletec.Tests.Infrastructure;

/// <summary>The song library and the playlists on a temp library.</summary>
public sealed class SongLibraryTests : IDisposable
{
    private readonly TempLibrary library = new();
    private readonly SqliteSongRepository songs;
    private readonly SqlitePlaylistRepository playlists;

    public SongLibraryTests()
    {
        songs = new SqliteSongRepository(library.Database, library.Clock, TempLibrary.Log<SqliteSongRepository>());
        playlists = new SqlitePlaylistRepository(library.Database, library.Clock, TempLibrary.Log<SqlitePlaylistRepository>());
    }

    public void Dispose() => library.Dispose();

    private static CancellationToken None => CancellationToken.None;

    private async Task<long> AddAsync(string title, string lyrics = "words", string? author = null)
        => (await songs.AddAsync(new SongDraft(title, lyrics, author, null, null, null), None)).Value;

    private static SongQuery Search(string typed) => SongQuery.Parse(typed, TanglishTable.Default);

    [Fact]
    public async Task A_song_is_added_found_updated_paged_and_deleted_with_its_playlist_rows()
    {
        var id = await AddAsync("How Great Thou Art", "O Lord my God\n\nThen sings my soul", "Carl Boberg");
        foreach (var title in new[] { "amazing grace", "Be Thou My Vision", "Blessed Assurance", "abide with me" })
        {
            await AddAsync(title);
        }

        var found = await songs.FindAsync(id, None);
        Assert.Equal(("How Great Thou Art", "O Lord my God\n\nThen sings my soul", "Carl Boberg"), (found!.Title, found.Lyrics, found.Author));

        Assert.True((await songs.UpdateAsync(id, new SongDraft("Great Thou Art", "O Lord", null, 72, "C", null))).IsSuccess);
        Assert.Equal(("Great Thou Art", 72, (string?)null), ((await songs.FindAsync(id, None))!.Title, (await songs.FindAsync(id, None))!.Tempo, (await songs.FindAsync(id, None))!.Author));

        var first = await songs.ListTitlesAsync(SongQuery.All, cursor: null, 3, None);
        var second = await songs.ListTitlesAsync(SongQuery.All, first.NextCursor, 3, None);
        Assert.Equal(["abide with me", "amazing grace", "Be Thou My Vision"], first.Items.Select(item => item.Title));
        Assert.True(first.HasMore);
        Assert.Equal(["Blessed Assurance", "Great Thou Art"], second.Items.Select(item => item.Title));
        Assert.False(second.HasMore);
        Assert.Equal(5, await songs.CountAsync(SongQuery.All, None));

        var playlist = (await playlists.CreateAsync("Sunday", None)).Value;
        await playlists.AddSongAsync(playlist, id, None);
        Assert.True((await songs.DeleteAsync(id, None)).IsSuccess);
        Assert.Null(await songs.FindAsync(id, None));
        Assert.Empty(await playlists.ListSongsAsync(playlist, None));
        Assert.Equal(0, (await playlists.ListAsync(None)).Single().SongCount);
        Assert.Equal("song.missing", (await songs.DeleteAsync(id, None)).Error.Code);
        Assert.Equal("song.missing", (await songs.UpdateAsync(id, new SongDraft("x", "y", null, null, null, null))).Error.Code);
    }

    [Fact]
    public async Task A_search_finds_a_song_by_title_word_lyric_word_or_Tanglish_spelling()
    {
        var grace = await AddAsync("Amazing Grace", "How sweet the sound");
        var tamil = await AddAsync("இயேசு என் நேசர்", "அவர் என் மேய்ப்பர்");
        await AddAsync("Blessed Assurance", "Jesus is mine");

        async Task<long[]> FindAsync(string typed)
        {
            var page = await songs.ListTitlesAsync(Search(typed), cursor: null, 50, None);
            Assert.Equal(page.Items.Count, await songs.CountAsync(Search(typed), None));
            return [.. page.Items.Select(item => item.Id)];
        }

        Assert.Equal([grace], await FindAsync("grace"));
        Assert.Equal([grace], await FindAsync("amazing swee"));
        Assert.Equal([tamil], await FindAsync("yesu"));
        Assert.Equal([tamil], await FindAsync("yesu nesar"));
        Assert.Equal([tamil], await FindAsync("இயேசு"));
        Assert.Empty(await FindAsync("grace yesu"));
        Assert.Empty(await FindAsync("qqqq"));
        Assert.Empty(await FindAsync("\"*"));
    }

    [Fact]
    public async Task A_song_without_a_title_is_refused_and_not_stored()
    {
        var added = await songs.AddAsync(new SongDraft("  ", "words", null, null, null, null), None);

        Assert.Equal(SongValidation.TitleRequired, added.Error);
        Assert.Equal(0, await songs.CountAsync(SongQuery.All, None));
    }

    [Fact]
    public async Task A_playlist_is_created_renamed_filled_in_order_emptied_and_deleted()
    {
        var first = await AddAsync("Zion");
        var second = await AddAsync("Abba");
        var id = (await playlists.CreateAsync("  Sunday   morning ", None)).Value;

        Assert.True((await playlists.RenameAsync(id, "Easter", None)).IsSuccess);
        Assert.True((await playlists.AddSongAsync(id, first, None)).IsSuccess);
        Assert.True((await playlists.AddSongAsync(id, second, None)).IsSuccess);
        Assert.True((await playlists.AddSongAsync(id, first, None)).IsSuccess);
        Assert.Equal(["Zion", "Abba"], (await playlists.ListSongsAsync(id, None)).Select(song => song.Title));
        Assert.Equal(("Easter", 2), ((await playlists.ListAsync(None)).Single().Name, (await playlists.ListAsync(None)).Single().SongCount));

        Assert.True((await playlists.RemoveSongAsync(id, first, None)).IsSuccess);
        Assert.True((await playlists.AddSongAsync(id, first, None)).IsSuccess);
        Assert.Equal(["Abba", "Zion"], (await playlists.ListSongsAsync(id, None)).Select(song => song.Title));

        Assert.True((await playlists.DeleteAsync(id, None)).IsSuccess);
        Assert.Empty(await playlists.ListAsync(None));
        Assert.Equal("playlist.missing", (await playlists.AddSongAsync(id, first, None)).Error.Code);
        Assert.Equal("playlist.missing", (await playlists.RenameAsync(id, "Gone", None)).Error.Code);
    }

    [Fact]
    public async Task A_playlist_name_is_one_of_a_kind_and_must_be_there()
    {
        var sunday = (await playlists.CreateAsync("Sunday", None)).Value;
        var evening = (await playlists.CreateAsync("Evening", None)).Value;

        Assert.Equal(PlaylistValidation.NameTaken, (await playlists.CreateAsync("SUNDAY", None)).Error);
        Assert.Equal(PlaylistValidation.NameTaken, (await playlists.RenameAsync(evening, "sunday", None)).Error);
        Assert.Equal(PlaylistValidation.NameRequired, (await playlists.CreateAsync(" \n ", None)).Error);
        Assert.Equal(PlaylistValidation.NameTooLong, (await playlists.RenameAsync(sunday, new string('n', 121), None)).Error);
        Assert.Equal(["Evening", "Sunday"], (await playlists.ListAsync(None)).Select(playlist => playlist.Name));
    }
}
