/*
 * Lists one category's media or a search's matches, and adds, plays and deletes items.
 * ShowCategoryAsync and SearchAsync both start through BeginLoad, which cancels the previous load,
 * then fill Items and start poster loading with the same token. ImportAsync copies each file
 * through the file store, then records it in the library, and deletes the copy if the record
 * fails. After an import, and after a delete, it raises Changed and refreshes the list. The
 * playback subscription made in the constructor is removed in Dispose, so Dispose must be called
 * once the view is done.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Core.Primitives;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Media;

namespace Miletec.Features.Media.Library;

/// <summary>
/// A category's media, with importing, searching, and deleting.
/// </summary>
public sealed partial class MediaLibraryViewModel : ObservableObject, IDisposable
{
    private readonly IMediaLibrary _library;
    private readonly IMediaLibraryFiles _files;
    private readonly IMediaPlayback _playback;
    private readonly MediaPosters _posters;
    private readonly IMediaDialogs _pickers;
    private readonly IDialogService _dialogs;
    private readonly ILogger<MediaLibraryViewModel> _logger;
    /// <summary>
    /// Source for the current list load. Each BeginLoad replaces it, so only the newest load may
    /// write Items or posters.
    /// </summary>
    private CancellationTokenSource? _load;
    /// <summary>
    /// Null when no category is picked. SearchAsync leaves it set, so IsSearching alone is what
    /// blocks import and reload during a search.
    /// </summary>
    private long? _categoryId;
    /// <summary>
    /// Set only while ImportAsync runs, so CancelImport and Dispose can reach it. The using in
    /// ImportAsync owns and disposes it.
    /// </summary>
    private CancellationTokenSource? _import;

    [ObservableProperty] private string _title = Text.Get("Nav_Media");
    [ObservableProperty] private string _countLabel = string.Empty;
    /// <summary>
    /// CanAdd and CanDrop read this flag, so the commands must re-query their enabled state when it
    /// changes.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(AddMediaCommand), nameof(DropCommand))]
    private bool _isSearching;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(AddMediaCommand), nameof(DropCommand))]
    private bool _hasCategory;
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddMediaCommand), nameof(DropCommand), nameof(CancelImportCommand))]
    private bool _isImporting;
    [ObservableProperty] private double _importProgress;
    [ObservableProperty] private string _importLabel = string.Empty;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasStatus))] private string? _status;
    [ObservableProperty] private bool _isEmpty = true;
    private string? _liveStatus; // status set when putting one up, so it can be replaced when it's taken down

    /// <summary>The items shown in the area.</summary>
    public ObservableCollection<MediaAssetItemViewModel> Items { get; } = new();

    /// <summary>The accepted size per kind, stated plainly.</summary>
    public string LimitsLabel { get; } = Text.Get("Media_Limits");

    /// <summary>Raised when media or a category changes, so the side list stays in step.</summary>
    public event EventHandler? Changed;

    public MediaLibraryViewModel(
        IMediaLibrary library,
        IMediaLibraryFiles files,
        MediaPosters posters,
        IMediaDialogs pickers,
        IDialogService dialogs,
        IMediaPlayback playback,
        ILogger<MediaLibraryViewModel> logger)
    {
        _library = library ?? throw new ArgumentNullException(nameof(library));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        // The subscription is made here and removed in Dispose. Without that removal the playback
        // service keeps this view model alive.
        _playback = playback ?? throw new ArgumentNullException(nameof(playback));
        // Reflect the live state when something else changes it, or when one drops off another screen.
        _playback.Changed += OnPlaybackChanged;
        _posters = posters ?? throw new ArgumentNullException(nameof(posters));
        _pickers = pickers ?? throw new ArgumentNullException(nameof(pickers));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>Whether there's a status to show.</summary>
    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    /// <summary>The friendly message for an empty area, which depends on what's selected.</summary>
    public string EmptyMessage => IsSearching
        ? Text.Get("Media_NoMatch")
        : HasCategory
            ? Text.Get("Media_EmptyCategory")
            : Text.Get("Media_ChooseCategory");

    /// <summary>Shows a category's media, or clears the view when none is picked.</summary>
    public async Task ShowCategoryAsync(MediaCategory? category)
    {
        // EmptyMessage reads IsSearching and HasCategory but is computed, so its change is raised
        // by hand after both are set.
        IsSearching = false;
        _categoryId = category?.Id;
        HasCategory = category is not null;
        Title = category?.Name ?? Text.Get("Nav_Media");
        OnPropertyChanged(nameof(EmptyMessage));

        if (category is null)
        {
            Fill([]);
            return;
        }

        // Cancels any earlier list or poster load still running before this one starts.
        var token = BeginLoad();
        try
        {
            var result = await _library.ListAssetsAsync(category.Id, token).ConfigureAwait(true);
            // A newer ShowCategoryAsync or SearchAsync cancelled this load while it awaited, so
            // its result is dropped rather than overwriting newer items.
            if (token.IsCancellationRequested) return;
            if (result.IsFailure)
            {
                Status = ErrorText.For(result.Error);
                Fill([]);
                return;
            }
            Fill(result.Value);
            // Not awaited. It shares this load's token, so the next BeginLoad stops it, and it
            // catches its own errors.
            _ = LoadPostersAsync(token);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Shows every item across categories that matches a search.</summary>
    public async Task SearchAsync(string normalized)
    {
        // _categoryId is kept, so clearing the search with ShowCategoryAsync can return to the
        // same category.
        IsSearching = true;
        Title = Text.Get("Media_SearchResults");
        OnPropertyChanged(nameof(EmptyMessage));

        var token = BeginLoad();
        try
        {
            var result = await _library.SearchAsync(normalized, token).ConfigureAwait(true);
            if (token.IsCancellationRequested) return;
            if (result.IsFailure)
            {
                Status = ErrorText.For(result.Error);
                Fill([]);
                return;
            }
            Fill(result.Value);
            _ = LoadPostersAsync(token);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Adds media the user dropped on the area. Each file is checked and copied in.</summary>
    public async Task ImportAsync(IReadOnlyList<string> paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        // Quietly does nothing in these states even when called directly rather than through the
        // commands, whose CanExecute checks the same flags.
        if (!_categoryId.HasValue || IsSearching || IsImporting || paths.Count == 0) return;

        var categoryId = _categoryId.Value;
        // Too many paths refuses the whole batch before anything is copied.
        if (paths.Count > MediaLibraryRules.MaxFilesPerImport)
        {
            Status = ErrorText.For(MediaLibraryRules.TooManyFiles);
            return;
        }

        // Disposed when the method ends. _import is cleared in the finally first, so CancelImport
        // never reaches a disposed source.
        using var import = new CancellationTokenSource();
        _import = import;
        IsImporting = true;

        var added = 0;
        var refusals = new List<string>();
        var cancelled = false;

        try
        {
            for (var index = 0; index < paths.Count; index++)
            {
                // Checked between files. A copy already under way is stopped instead by the token
                // passed to the file store.
                if (import.IsCancellationRequested)
                {
                    cancelled = true;
                    break;
                }

                var path = paths[index];
                // For example "C:\clips\intro.mp4" and "clips/intro.mp4" both give "intro" before
                // cleaning.
                var label = MediaLibraryRules.CleanFileLabel(SafeFileName(path));
                // Counts from one, so the second of three files shows 2 of 3.
                ImportLabel = Text.Format("Media_Adding", label, index + 1, paths.Count);
                ImportProgress = 0;

                // Created after an await with ConfigureAwait(true), so it captures the UI context
                // and progress reports update ImportProgress there. The fraction is per file,
                // reset to 0 above.
                var progress = new Progress<double>(fraction => ImportProgress = fraction);
                Result<StoredLibraryFile> stored;
                try
                {
                    stored = await _files.ImportAsync(path, progress, import.Token).ConfigureAwait(true);
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                    break;
                }

                // A refused file is noted with its label and reason, and the loop moves on to the
                // next path.
                if (stored.IsFailure)
                {
                    refusals.Add(label + ": " + ErrorText.For(stored.Error));
                    continue;
                }

                // Record it; if the record fails, drop the copy so it isn't leaked. The record itself
                // finishes even if this is cancelled — it's a short, local write.
                var recorded = await _library.AddAssetAsync(categoryId, stored.Value).ConfigureAwait(true);
                if (recorded.IsFailure)
                {
                    await _files.DeleteAsync(stored.Value.FileName).ConfigureAwait(true);
                    refusals.Add(label + ": " + ErrorText.For(recorded.Error));
                    continue;
                }

                added++;
            }
        }
        catch (Exception ex)
        {
            MediaLog.CommandFailed(_logger, ex);
            refusals.Add(Text.Get("Media_AddingStopped"));
        }
        finally
        {
            // Runs even after an exception, so the commands re-enable and the progress display
            // clears.
            _import = null;
            IsImporting = false;
            ImportProgress = 0;
            ImportLabel = string.Empty;
        }

        MediaLog.ImportFinished(_logger, added, refusals.Count, cancelled);
        Status = Summary(added, refusals, cancelled);

        if (added > 0) Changed?.Invoke(this, EventArgs.Empty);
        // Refreshes only if the user is still on the category imported into. If they switched
        // category or started a search meanwhile, the list is left as is.
        if (_categoryId == categoryId && !IsSearching) await ReloadAsync().ConfigureAwait(true);
    }

    /// <summary>Reloads the area that's showing, after a change made elsewhere.</summary>
    public Task ReloadAsync()
    {
        if (!_categoryId.HasValue || IsSearching) return Task.CompletedTask;
        // The current Title is passed as the name, and ShowCategoryAsync writes it back to Title,
        // so the heading stays unchanged.
        return ShowCategoryAsync(new MediaCategory(_categoryId.Value, Title, 0));
    }

    private bool CanAdd() => HasCategory && !IsSearching && !IsImporting;

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private async Task AddMediaAsync()
    {
        try
        {
            // If the picker returns null, ImportAsync throws, and the catch below reports it as a
            // failed add.
            var paths = _pickers.RequestMediaFiles();
            await ImportAsync(paths).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            MediaLog.CommandFailed(_logger, ex);
            Status = Text.Get("Common_FilesAddFailed");
        }
    }

    /// <summary>
    /// A null or empty drop leaves the command disabled.
    /// </summary>
    private bool CanDrop(IReadOnlyList<string>? paths) => CanAdd() && paths is { Count: > 0 };

    [RelayCommand(CanExecute = nameof(CanDrop))]
    private async Task DropAsync(IReadOnlyList<string>? paths)
    {
        // Execute can be called without checking CanExecute first, so null is guarded again here.
        if (paths is null) return;
        try
        {
            await ImportAsync(paths).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            MediaLog.CommandFailed(_logger, ex);
            Status = Text.Get("Common_FilesAddFailed");
        }
    }

    private bool CanCancelImport() => IsImporting;

    [RelayCommand(CanExecute = nameof(CanCancelImport))]
    private void CancelImport() => _import?.Cancel();

    [RelayCommand]
    private void Play(MediaAssetItemViewModel? item)
    {
        if (item is null) return;
        try
        {
            var result = _playback.Show(item.Asset);
            // Remembered so OnPlaybackChanged can tell whether the status still shown is this live
            // message or something set later.
            _liveStatus = result.IsSuccess ? Text.Format("Media_Live", item.Name) : null;
            Status = _liveStatus ?? ErrorText.For(result.Error);
        }
        catch (Exception ex)
        {
            MediaLog.CommandFailed(_logger, ex);
            Status = ErrorText.For(PlaybackRules.CannotOpen);
        }
    }

    private void OnPlaybackChanged(object? sender, EventArgs e)
    {
        // Clears the status only while it is still the live message. An error shown after playing
        // stays when playback ends.
        if (_playback.Current is null && _liveStatus is not null && Status == _liveStatus) Status = null;
        // Forgotten once nothing is showing, whether or not the status was cleared.
        if (_playback.Current is null) _liveStatus = null;
    }

    [RelayCommand]
    private async Task DeleteAsync(MediaAssetItemViewModel? item)
    {
        if (item is null) return;
        try
        {
            // Declining the confirmation leaves everything untouched.
            if (!_dialogs.Confirm(Text.Format("Common_DeleteQuestion", item.Name),
                Text.Get("Media_FileDeleteMessage"), Text.Get("Common_Delete"))) return;

            // The success value is the stored file name, used for both withdrawing playback and
            // deleting the copy.
            var result = await _library.DeleteAssetAsync(item.Id).ConfigureAwait(true);
            if (result.IsFailure)
            {
                Status = ErrorText.For(result.Error);
                return;
            }

            // Putting it down on the big screen, before the file goes.
            _playback.Withdraw([result.Value]);
            await _files.DeleteAsync(result.Value).ConfigureAwait(true);

            // Removes the single item in place instead of reloading, so posters already loaded
            // stay.
            Items.Remove(item);
            UpdateCount();
            Status = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            MediaLog.CommandFailed(_logger, ex);
            Status = Text.Get("Media_FileDeleteFailed");
        }
    }

    private static string Summary(int added, List<string> refusals, bool cancelled)
    {
        // Examples: 0 added, no refusals and cancelled gives the stopped-none text. 0 added with
        // refusals starts empty and gets only the not-added note. 2 added, cancelled, 3 refusals
        // gives the added text, the stopped-rest text, the first refusal and "2 more".
        var message = added switch
        {
            0 when refusals.Count == 0 && cancelled => Text.Get("Media_StoppedNone"),
            0 => string.Empty,
            1 => Text.Get("Media_OneAdded"),
            _ => Text.Format("Media_Added", added),
        };
        if (cancelled && added > 0) message = message + " " + Text.Get("Media_StoppedRest");
        if (refusals.Count > 0)
        {
            var first = refusals[0];
            var more = refusals.Count > 1 ? " " + Text.Format("Media_MoreNotAdded", refusals.Count - 1) : string.Empty;
            var note = Text.Format("Media_NotAdded", first) + more;
            message = string.IsNullOrEmpty(message) ? note : message + " " + note;
        }
        // Trim drops the spaces the joins can leave. With nothing added, refused or cancelled the
        // result is empty, and HasStatus then hides it.
        return message.Trim();
    }

    private static string SafeFileName(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return string.Empty;
        // Both separators are split on whatever the platform, so "a/b\c.mp4" gives "c.mp4", then
        // "c".
        var slash = path.LastIndexOfAny(['\\', '/']);
        return Path.GetFileNameWithoutExtension(slash >= 0 ? path[(slash + 1)..] : path);
    }

    private CancellationToken BeginLoad()
    {
        // The old source is cancelled before it is disposed, so tokens already handed to earlier
        // loads still see the cancellation.
        _load?.Cancel();
        _load?.Dispose();
        _load = new CancellationTokenSource();
        return _load.Token;
    }

    public void Dispose()
    {
        _playback.Changed -= OnPlaybackChanged;
        // The import source is only cancelled here, not disposed, because the using in ImportAsync
        // owns it.
        _import?.Cancel();
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
    }

    private void Fill(IReadOnlyList<MediaAsset> assets)
    {
        // Replaces the whole list. Each item gets the path the file store resolves for its file
        // name.
        Items.Clear();
        foreach (var asset in assets)
            Items.Add(new MediaAssetItemViewModel(asset, _files.ResolvePath(asset.FileName)));
        UpdateCount();
    }

    private void UpdateCount()
    {
        IsEmpty = Items.Count == 0;
        // One file uses the singular text. Zero and any larger count use the counted form.
        CountLabel = Items.Count == 1 ? Text.Get("Media_OneFile") : Text.Format("Media_Files", Items.Count);
    }

    private async Task LoadPostersAsync(CancellationToken token)
    {
        try
        {
            // Pictures decode straight here, downsampled so a gallery costs little; videos ask the poster store.
            foreach (var item in Items.Where(i => i.Kind == MediaKind.Image && !i.IsMissing).ToList())
            {
                if (token.IsCancellationRequested) return;
                var image = await Miletec.Features.Shared.Media.PictureDecoder
                    .DecodeAsync(item.StoredPath, PictureDecoder.TileBox, PictureDecoder.TileBox, MediaLibraryRules.MaxImageSide, MediaLibraryRules.MaxImagePixels).ConfigureAwait(true);
                // A decode that finishes after cancellation is discarded, so a stale load sets no
                // more posters.
                if (!token.IsCancellationRequested) item.Poster = image;
            }

            foreach (var item in Items.Where(i => i.Kind == MediaKind.Video && !i.IsMissing).ToList())
            {
                if (token.IsCancellationRequested) return;
                // Video posters come from the poster store with the token, and are set without a
                // second check.
                var image = await _posters.GetAsync(item.Asset.FileName, token).ConfigureAwait(true);
                item.Poster = image;
            }
        }
        catch (Exception ex) { MediaLog.LoadFailed(_logger, ex); }
    }
}
