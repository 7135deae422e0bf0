using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Miletec.Core.Primitives;
using Miletec.Core.Songs;
using Miletec.Features.Songs.Editor;
using Miletec.Features.Shared.Localization;

using Microsoft.Extensions.Logging;

namespace Miletec.Features.Songs.Playlists;

// Playlists — the named lists of songs, browsed one at a time.
public sealed partial class PlaylistsViewModel : ObservableObject
{
    private readonly IPlaylistRepository _repository;
    private readonly ISongDialogs _dialogs;
    private readonly ILogger<PlaylistsViewModel> _logger;
    private readonly List<Playlist> _all = [];

    public PlaylistsViewModel(
        IPlaylistRepository repository,
        ISongDialogs dialogs,
        ILogger<PlaylistsViewModel> logger)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string Title { get; } = Text.Get("Playlist_Title");

    // ---- Search ---------------------------------------------------
    //
    // Search narrows the playlists by name; the songs inside a playlist
    // are not searched.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSearching))]
    [NotifyPropertyChangedFor(nameof(EmptyMessage))]
    public partial string SearchText { get; set; } = string.Empty;

    public ObservableCollection<Playlist> Items { get; } = [];

    // The playlist whose songs are showing — set by Open, cleared by Back
    // and when a refresh no longer finds it. The view shows its name as
    // the heading.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OpenPlaylistName))]
    public partial Playlist? OpenPlaylist { get; set; }

    // True while the songs of OpenPlaylist are showing, false while the
    // playlists are — one visible list either way, which is what the
    // page is.
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveSongCommand))]
    public partial bool IsShowingSongs { get; set; }

    public string OpenPlaylistName => OpenPlaylist?.Name ?? string.Empty;

    // True when an open playlist holds no songs.
    public bool OpenPlaylistIsEmpty => IsShowingSongs && Songs.Count == 0;

    // The open playlist's songs — the same row shape as the library, so
    // "open a song" means the same thing wherever a list shows one.
    public ObservableCollection<SongListItem> Songs { get; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RenameCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    public partial Playlist? SelectedPlaylist { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveSongCommand))]
    public partial SongListItem? SelectedSong { get; set; }

    // The page's one voice.
    [ObservableProperty]
    public partial string? StatusMessage { get; set; }

    // Raised when the selected song in a playlist changes. The page
    // decides what that opens, which keeps this VM ignorant of the pages
    // beside it.
    public event EventHandler<SongListItem?>? SongSelected;

    public string EmptyMessage => IsSearching
        ? Text.Get("Playlist_NoMatch")
        : Text.Get("Playlist_NoneYetHint");

    public bool IsSearching => !string.IsNullOrWhiteSpace(SearchText);

    public bool IsEmpty => Items.Count == 0;

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    // ---- Commands -------------------------------------------------

    [RelayCommand]
    // The toolkit hands the handler the cancellable execution's token.
    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        try
        {
            var all = await _repository.ListAsync(cancellationToken).ConfigureAwait(true);

            // Search narrows the view, never the cache: clearing the field
            // comes straight back with the whole collection.
            _all.Clear();
            _all.AddRange(all);

            ApplySearch();

            // The playlist being browsed may be gone. Match by id when the
            // fresh list says it still exists, close when it doesn't: the
            // header and the selection must never outlive their row.
            if (OpenPlaylist is { } open)
            {
                OpenPlaylist = Items.FirstOrDefault(playlist => playlist.Id == open.Id);

                if (OpenPlaylist is null)
                {
                    CloseOpenPlaylist();
                }
            }

            OnPropertyChanged(nameof(IsEmpty));
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_ReadFailed");
        }
    }

    [RelayCommand]
    private async Task CreateAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The dialog is the whole gesture. Null means it was cancelled:
            // nothing to say, nothing to refresh.
            var name = _dialogs.RequestPlaylistName(null);

            if (name is null)
            {
                return;
            }

            IsBusy = true;

            var created = await _repository.CreateAsync(name, cancellationToken).ConfigureAwait(true);

            if (created.IsFailure)
            {
                StatusMessage = ErrorText.For(created.Error);
                return;
            }

            SongsLog.PlaylistCreated(_logger, created.Value);
            StatusMessage = null;

            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_CreateFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task OpenAsync(Playlist? playlist, CancellationToken cancellationToken)
    {
        if (playlist is null)
        {
            return;
        }

        try
        {
            IsBusy = true;

            var songs = await _repository.ListSongsAsync(playlist.Id, cancellationToken).ConfigureAwait(true);

            Songs.Clear();

            foreach (var song in songs)
            {
                Songs.Add(song);
            }

            OpenPlaylist = playlist;

            IsShowingSongs = true;

            StatusMessage = null;
            OnPropertyChanged(nameof(OpenPlaylistIsEmpty));
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_OpenFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedPlaylist))]
    private async Task RenameAsync(CancellationToken cancellationToken)
    {
        try
        {
            var playlist = SelectedPlaylist;

            if (playlist is null)
            {
                return;
            }

            var name = _dialogs.RequestPlaylistName(playlist.Name);

            if (name is null
                || string.Equals(name, playlist.Name, StringComparison.Ordinal))
            {
                return;
            }

            IsBusy = true;

            var renamed = await _repository.RenameAsync(playlist.Id, name, cancellationToken).ConfigureAwait(true);

            if (renamed.IsFailure)
            {
                StatusMessage = ErrorText.For(renamed.Error);
                return;
            }

            SongsLog.PlaylistRenamed(_logger, playlist.Id);
            StatusMessage = Text.Format("Common_RenamedTo", name);

            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_RenameFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedPlaylist))]
    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        try
        {
            var playlist = SelectedPlaylist;

            if (playlist is null)
            {
                return;
            }

            // Only the list goes — never the songs inside it, which belong
            // to the collection. The wording says exactly that.
            if (!_dialogs.Confirm(
                    Text.Get("Playlist_Delete"),
                    Text.Format("Playlist_DeleteMessage", playlist.Name),
                    Text.Get("Playlist_Delete")))
            {
                return;
            }

            IsBusy = true;

            var deleted = await _repository.DeleteAsync(playlist.Id, cancellationToken).ConfigureAwait(true);

            if (deleted.IsFailure)
            {
                StatusMessage = ErrorText.For(deleted.Error);
                return;
            }

            SongsLog.PlaylistRemoved(_logger, playlist.Id);
            StatusMessage = Text.Format("Common_DeletedQuoted", playlist.Name);

            // Closed and cleared before the list is re-read: the header and
            // the selection point at a row that no longer exists.
            if (OpenPlaylist?.Id == playlist.Id)
            {
                CloseOpenPlaylist();
            }

            SelectedPlaylist = null;

            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_DeleteFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedSongInPlaylist))]
    private async Task RemoveSongAsync(CancellationToken cancellationToken)
    {
        try
        {
            var playlist = OpenPlaylist;
            var song = SelectedSong;

            if (playlist is null || song is null)
            {
                return;
            }

            IsBusy = true;

            var removed = await _repository.RemoveSongAsync(playlist.Id, song.Id, cancellationToken).ConfigureAwait(true);

            if (removed.IsFailure)
            {
                StatusMessage = ErrorText.For(removed.Error);
                return;
            }

            SongsLog.SongRemovedFromPlaylist(_logger, playlist.Id, song.Id);

            // The playlists are read again, and the open one with them, so
            // its song list shows what the database now holds.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            await ReopenAsync(cancellationToken).ConfigureAwait(true);

            StatusMessage = Text.Format("Playlist_SongRemoved", song.Title, playlist.Name);
        }
        catch (OperationCanceledException)
        {
            // Left the page.
        }
        catch (Exception exception)
        {
            SongsLog.PlaylistsFailed(_logger, exception);
            StatusMessage = Text.Get("Playlist_SongRemoveFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Back from a playlist's songs to the playlists. No refresh: opening
    // a playlist again re-reads its songs.
    [RelayCommand]
    private void Back()
    {
        CloseOpenPlaylist();
    }

    // Read the open playlist again — after anything that changed what it
    // contains. Does nothing while the playlists are showing.
    public Task ReopenAsync(CancellationToken cancellationToken)
    {
        return IsShowingSongs && OpenPlaylist is { } playlist
            ? OpenAsync(playlist, cancellationToken)
            : Task.CompletedTask;
    }

    // ---- Search, local form ---------------------------------------

    // Case-insensitive substring over playlist names.
    private void ApplySearch()
    {
        var query = SearchText.Trim();
        var selected = SelectedPlaylist;

        Items.Clear();

        foreach (var playlist in _all)
        {
            if (query.Length == 0 || playlist.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase))
            {
                Items.Add(playlist);
            }
        }

        // The selection is the playlist's id, not its row — rebuilding the
        // view must not drop it while the row is still there (which keeps
        // Rename and Delete alive across a refresh and across each
        // keystroke that still matches it).
        SelectedPlaylist = selected is null
            ? null
            : Items.FirstOrDefault(playlist => playlist.Id == selected.Id);

        OnPropertyChanged(nameof(IsEmpty));
    }

    [RelayCommand]
    public void ClearSearch()
    {
        SearchText = string.Empty;
    }

    private void CloseOpenPlaylist()
    {
        IsShowingSongs = false;
        OpenPlaylist = null;
        SelectedSong = null;
        Songs.Clear();

        OnPropertyChanged(nameof(OpenPlaylistIsEmpty));
    }

    private bool HasSelectedPlaylist() => SelectedPlaylist is not null;

    private bool HasSelectedSongInPlaylist() => IsShowingSongs && SelectedSong is not null;

    // Add a song to a playlist, re-read the playlists, and re-open the
    // playlist if it is the one showing, so its song list gains the row
    // immediately.
    public async Task<Result> AddSongAsync(Playlist playlist, long songId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(playlist);

        var result = await _repository.AddSongAsync(playlist.Id, songId, cancellationToken).ConfigureAwait(true);

        if (result.IsFailure)
        {
            return result;
        }

        await RefreshAsync(cancellationToken).ConfigureAwait(true);

        if (IsShowingSongs && OpenPlaylist?.Id == playlist.Id)
        {
            await OpenAsync(OpenPlaylist, cancellationToken).ConfigureAwait(true);
        }

        return Result.Success();
    }

    // Drop the song selection.
    public void ClearSelection()
    {
        SelectedSong = null;
    }

    partial void OnSelectedSongChanged(SongListItem? value)
    {
        SongSelected?.Invoke(this, value);
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplySearch();
    }
}
