/*
 * Coordinates the song screen by holding the library list, playlist list, detail pane and output
 * panel view models, and by running the add, edit, delete and add-to-playlist commands against
 * ISongRepository and ISongDialogs. Every command ignores cancellation quietly and reports other
 * exceptions and failed Results through StatusMessage. The current song is read from the library
 * first and from the playlist list second. Selection events from either list clear the other list,
 * refresh command availability, and show or clear the detail pane. OpenAsync fills the lists on
 * first use.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Primitives;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Output;
using Miletec.Features.Songs.Detail;
using Miletec.Features.Songs.Editor;
using Miletec.Features.Songs.Library;
using Miletec.Features.Songs.Playlists;

namespace Miletec.Features.Songs;

/// <summary>
/// 곡 화면의 뷰모델. 전체 목록·명단·상세 화면을 묶고 곡 추가·편집·삭제를 맡는다.
/// </summary>
public sealed partial class SongsViewModel : ObservableObject
{
    private readonly ISongRepository _repository;
    private readonly ISongDialogs _dialogs;
    private readonly IClipboard _clipboard;
    private readonly ILogger<SongsViewModel> _logger;
    /// <summary>
    /// Set while one list is being cleared from the other list's handler, so a selection event
    /// raised by that clearing does not clear the list the user just chose.
    /// </summary>
    private bool _syncingSelection;

    public SongsViewModel(
        SongLibraryViewModel library,
        PlaylistsViewModel playlists,
        SongDetailViewModel detail,
        OutputPanelViewModel output,
        ISongRepository repository,
        ISongDialogs dialogs,
        IClipboard clipboard,
        ILogger<SongsViewModel> logger)
    {
        Library = library ?? throw new ArgumentNullException(nameof(library));
        Playlists = playlists ?? throw new ArgumentNullException(nameof(playlists));
        Detail = detail ?? throw new ArgumentNullException(nameof(detail));
        Output = output ?? throw new ArgumentNullException(nameof(output));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Selection changes in either list reach the detail pane and the edit, delete and
        // add-to-playlist commands only through these two handlers.
        Library.SelectionChanged += OnLibrarySelectionChanged;
        Playlists.SongSelected += OnPlaylistSelectionChanged;
    }

    public string Title { get; } = Text.Get("Nav_Song");

    public SongLibraryViewModel Library { get; }

    /// <summary>
    /// The generated StatusMessage setter also raises a change for HasStatusMessage, so bindings on
    /// the status line's visibility update together with its text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string? _statusMessage;

    /// <summary>상태 줄에 보일 내용이 있는지의 여부.</summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public PlaylistsViewModel Playlists { get; }

    public SongDetailViewModel Detail { get; }

    public OutputPanelViewModel Output { get; }

    [RelayCommand]
    private async Task OpenAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Only empty lists are loaded, so reopening the screen keeps the items and selection
            // already in place; a list that is truly empty is simply read again.
            if (Library.Items.Count == 0)
            {
                await Library.ReloadAsync(cancellationToken).ConfigureAwait(true);
            }

            if (Playlists.Items.Count == 0)
            {
                await Playlists.RefreshAsync(cancellationToken).ConfigureAwait(true);
            }
        }
        catch (OperationCanceledException)
        {
            // 취소는 조용히 넘긴다.
        }
        catch (Exception ex)
        {
            SongsLog.LibraryFailed(_logger, ex);
            StatusMessage = Text.Get("Songs_LibraryReadFailed");
        }
    }

    [RelayCommand]
    private async Task AddNewSongAsync(CancellationToken cancellationToken)
    {
        try
        {
            SongsLog.AddSongRequested(_logger);

            // FromClipboard returns null and sets an error status when the clipboard cannot be
            // used as lyrics, but the dialog is still requested with that null.
            NewSong? entered = _dialogs.RequestNewSong(FromClipboard());
            if (entered == null)
            {
                return;
            }

            Result<long> saved = await _repository.AddAsync(entered.Draft, cancellationToken).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                SongsLog.SongRefused(_logger, saved.Error.Code);
                StatusMessage = ErrorText.For(saved.Error);
                return;
            }

            SongsLog.SongSaved(_logger, saved.Value);
            StatusMessage = Text.Format("Songs_Added", entered.Draft.Title);

            // The reload comes before Select so the newly saved id is already in the library list
            // when it is selected.
            await Library.ReloadAsync(cancellationToken).ConfigureAwait(true);
            Library.Select(saved.Value);

            // The detail pane loads the new song before ShowFirstSlideLive is tried. Only a true
            // result replaces the Songs_Added status with Songs_AddedShown; otherwise the earlier
            // text stays.
            if (entered.ShowAtOnce)
            {
                await Detail.ShowAsync(saved.Value).ConfigureAwait(true);

                if (Detail.ShowFirstSlideLive())
                {
                    SongsLog.NewSongShown(_logger, saved.Value);
                    StatusMessage = Text.Format("Songs_AddedShown", entered.Draft.Title);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // 취소는 조용히 넘긴다.
        }
        catch (Exception ex)
        {
            SongsLog.AddSongFailed(_logger, ex);
            StatusMessage = Text.Get("Songs_DialogFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedSong))]
    private async Task EditSongAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The selection is read again here because it can change between the CanExecute check
            // and the moment the command runs.
            if (SelectedSongId is not { } songId)
            {
                return;
            }

            // The song is fetched fresh from the repository instead of using the list item. A null
            // result means the song no longer exists, so the library is reloaded to match the
            // store.
            Song? song = await _repository.FindAsync(songId, cancellationToken).ConfigureAwait(true);
            if (song == null)
            {
                StatusMessage = Text.Get("Songs_Gone");
                await Library.ReloadAsync(cancellationToken).ConfigureAwait(true);
                return;
            }

            SongDraft? entered = _dialogs.RequestSongEdit(song);
            if (entered == null)
            {
                return;
            }

            Result saved = await _repository.UpdateAsync(songId, entered, cancellationToken).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                SongsLog.SongRefused(_logger, saved.Error.Code);
                StatusMessage = ErrorText.For(saved.Error);
                return;
            }

            SongsLog.SongEdited(_logger, songId);
            StatusMessage = Text.Format("Songs_Saved", entered.Title);

            // 고친 곡을 다시 선택해 둔다 — 제목이 바뀌어도 곡은 같은 곡이다.
            await Library.ReloadAsync(cancellationToken).ConfigureAwait(true);
            Library.Select(songId);

            // 고친 제목을 명단에도 즉시 반영한다.
            await Playlists.ReopenAsync(cancellationToken).ConfigureAwait(true);

            // 곡이 바뀌면 보던 화면도 바뀐 내용으로 맞춘다.
            await Detail.ShowAsync(songId).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // 취소는 조용히 넘긴다.
        }
        catch (Exception ex)
        {
            SongsLog.AddSongFailed(_logger, ex);
            StatusMessage = Text.Get("Songs_EditFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedSong))]
    private async Task DeleteSongAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Id and title use the same precedence, library first and then playlist, so they
            // describe one item; the title feeds the confirmation and status texts.
            if (SelectedSongId is not { } songId || SelectedSongTitle is not { } title)
            {
                return;
            }

            if (!_dialogs.Confirm(
                    Text.Get("Songs_Delete"),
                    Text.Format("Songs_DeleteMessage", title),
                    Text.Get("Songs_Delete")))
            {
                return;
            }

            Result deleted = await _repository.DeleteAsync(songId, cancellationToken).ConfigureAwait(true);
            if (deleted.IsFailure)
            {
                StatusMessage = ErrorText.For(deleted.Error);
                return;
            }

            SongsLog.SongDeleted(_logger, songId);
            StatusMessage = Text.Format("Common_DeletedQuoted", title);

            // 곡이 지워지면 상세 화면을 비운다.
            Detail.Clear();

            // 곡이 줄었으니 전체 목록과 명단을 다시 읽는다.
            await Library.ReloadAsync(cancellationToken).ConfigureAwait(true);
            // After a delete, the playlists are both refreshed and reopened, whereas an edit only
            // reopens them.
            await Playlists.RefreshAsync(cancellationToken).ConfigureAwait(true);
            await Playlists.ReopenAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // 취소는 조용히 넘긴다.
        }
        catch (Exception ex)
        {
            SongsLog.AddSongFailed(_logger, ex);
            StatusMessage = Text.Get("Songs_DeleteFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedSong))]
    private async Task AddToPlaylistAsync(Playlist playlist, CancellationToken cancellationToken)
    {
        try
        {
            // The playlist comes from the command parameter and can be null; a null playlist or a
            // missing selection ends the command without any status change.
            if (playlist == null
                || SelectedSongId is not { } songId
                || SelectedSongTitle is not { } title)
            {
                return;
            }

            Result added = await Playlists.AddSongAsync(playlist, songId, cancellationToken).ConfigureAwait(true);
            if (added.IsFailure)
            {
                SongsLog.PlaylistAddRefused(_logger, added.Error.Code);
                StatusMessage = ErrorText.For(added.Error);
                return;
            }

            SongsLog.SongAddedToPlaylist(_logger, playlist.Id, songId);
            StatusMessage = Text.Format("Playlist_SongAdded", title, playlist.Name);
        }
        catch (OperationCanceledException)
        {
            // 취소는 조용히 넘긴다.
        }
        catch (Exception ex)
        {
            SongsLog.PlaylistsFailed(_logger, ex);
            StatusMessage = Text.Get("Playlist_SongAddFailed");
        }
    }

    /// <summary>클립보드의 가사를 새 곡의 바탕으로 읽는다. 읽지 못하면 상태 줄에 이유를 남긴다.</summary>
    private PastedSong? FromClipboard()
    {
        // A successful read clears any earlier status; a refusal logs the error code, shows its
        // text and returns null.
        Result<PastedSong> pasted = LyricPaste.From(_clipboard);
        if (pasted.IsSuccess)
        {
            StatusMessage = null;
            return pasted.Value;
        }

        SongsLog.PasteRefused(_logger, pasted.Error.Code);
        StatusMessage = ErrorText.For(pasted.Error);
        return null;
    }

    /// <summary>
    /// The library selection takes precedence over the playlist selection. Because selecting in one
    /// list clears the other, normally only one of them is set.
    /// </summary>
    private long? SelectedSongId => Library.SelectedSong?.Id ?? Playlists.SelectedSong?.Id;

    private string? SelectedSongTitle => Library.SelectedSong?.Title ?? Playlists.SelectedSong?.Title;

    /// <summary>
    /// Serves as CanExecute for the three selection commands, which re-query it whenever
    /// NotifySelectionCommands raises CanExecuteChanged.
    /// </summary>
    private bool HasSelectedSong() => SelectedSongId is not null;

    private void OnLibrarySelectionChanged(object? sender, SongListItem? selected)
    {
        // 전체 목록 쪽 선택은 명단의 선택을 치우고, 그 반대도 마찬가지다 — 한 번에 하나의 곡만 잡힌다.
        if (selected is not null && !_syncingSelection)
        {
            _syncingSelection = true;
            Playlists.ClearSelection();
            _syncingSelection = false;
        }

        ShowSelection(selected);
    }

    private void OnPlaylistSelectionChanged(object? sender, SongListItem? selected)
    {
        // Example: picking a song in the library runs the library handler, which sets the flag and
        // clears the playlist. If the playlist then raises SongSelected with null, this branch is
        // skipped, and the check below keeps the detail pane showing the library song.
        if (selected is not null && !_syncingSelection)
        {
            _syncingSelection = true;
            Library.ClearSelection();
            _syncingSelection = false;
        }

        // 명단 쪽 선택이 비어도 전체 목록이 곡을 잡고 있으면 화면을 그대로 둔다.
        if (selected is not null || Library.SelectedSong is null)
        {
            ShowSelection(selected);
        }
    }

    private void ShowSelection(SongListItem? selected)
    {
        // Command states are refreshed before the early return, so they follow every selection
        // change, including one that clears the selection.
        NotifySelectionCommands();

        if (selected == null)
        {
            // When one list is cleared but the other still holds a song, the pane is kept; it is
            // cleared only when neither list has a selection.
            if (SelectedSongId == null)
            {
                Detail.Clear();
            }

            return;
        }

        // The load is started without awaiting it because this handler is synchronous, so the
        // handler returns before the detail pane has finished loading.
        _ = Detail.ShowAsync(selected.Id);
    }

    private void NotifySelectionCommands()
    {
        EditSongCommand.NotifyCanExecuteChanged();
        DeleteSongCommand.NotifyCanExecuteChanged();
        AddToPlaylistCommand.NotifyCanExecuteChanged();
    }
}
