using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Media.Categories;

/// <summary>One row of the category list — the category and how many files it holds.</summary>
public sealed class MediaCategoryItemViewModel
{
    public MediaCategoryItemViewModel(MediaCategory category)
    {
        Category = category ?? throw new ArgumentNullException(nameof(category));
    }

    public MediaCategory Category { get; }

    public long Id => Category.Id;

    public string Name => Category.Name;

    /// <summary>"5 files", or "1 file".</summary>
    public string CountLabel => Category.ItemCount == 1
        ? Text.Get("Media_OneFile")
        : Text.Format("Media_Files", Category.ItemCount);

    public override string ToString() => Name;
}

/// <summary>The category column of the media tab — its own objects, a filter that reaches them,
/// creating, renaming and deleting.</summary>
public sealed partial class MediaCategoriesViewModel : ObservableObject
{
    private readonly IMediaLibrary _library;
    private readonly IMediaLibraryFiles _files;
    private readonly IDialogService _dialogs;
    private readonly IMediaPlayback _playback;
    private readonly ILogger<MediaCategoriesViewModel> _logger;

    private List<MediaCategory> _all = [];
    private string? _filter;

    public MediaCategoriesViewModel(
        IMediaLibrary library,
        IMediaLibraryFiles files,
        IDialogService dialogs,
        IMediaPlayback playback,
        ILogger<MediaCategoriesViewModel> logger)
    {
        _library = library ?? throw new ArgumentNullException(nameof(library));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _playback = playback ?? throw new ArgumentNullException(nameof(playback));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public ObservableCollection<MediaCategoryItemViewModel> Items { get; } = [];

    [ObservableProperty]
    public partial MediaCategoryItemViewModel? Selected { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    public partial string? Status { get; set; }

    [ObservableProperty]
    public partial bool IsEmpty { get; set; } = true;

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    /// <summary>"no category matches" under a filter, "no categories" otherwise.</summary>
    public string EmptyMessage => _filter is null ? Text.Get("Common_NoCategories") : Text.Get("Media_NoCategoryMatch");

    public event EventHandler? SelectionChanged;

    /// <summary>
    /// Fires on every change of Selected, including the ones Show makes while rebuilding the list.
    /// </summary>
    partial void OnSelectedChanged(MediaCategoryItemViewModel? value)
    {
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Resumes on the captured context, because Items and Status are changed after each
            // await.
            var loaded = await _library.ListCategoriesAsync(cancellationToken).ConfigureAwait(true);
            if (loaded.IsFailure)
            {
                Status = ErrorText.For(loaded.Error);
                return;
            }

            // A failed or cancelled read leaves the previous list and rows untouched.
            _all = loaded.Value.ToList();
            Show(Selected?.Id);
        }
        catch (OperationCanceledException)
        {
            // The view left while a read was running.
        }
        catch (Exception exception)
        {
            MediaLog.LoadFailed(_logger, exception);
            Status = Text.Get("Common_CategoriesReadFailed");
        }
    }

    /// <summary>Applies the category filter and announces the empty message it changes.</summary>
    public void Filter(string? normalized)
    {
        _filter = normalized;
        // EmptyMessage is computed from _filter rather than stored, so its change has to be
        // announced by hand.
        OnPropertyChanged(nameof(EmptyMessage));
        Show(Selected?.Id);
    }

    public void Select(long id)
    {
        // An id with no visible row clears the selection.
        Selected = Items.FirstOrDefault(item => item.Id == id);
    }

    [RelayCommand]
    private async Task CreateAsync()
    {
        try
        {
            var name = _dialogs.RequestText(Text.Get("Common_NewCategory"), Text.Get("Common_CategoryName"), Text.Get("Common_Create"), null, MediaLibraryRules.MaxNameLength);
            if (name is null)
            {
                return;
            }

            // Commands run with no token, so a reload they start is never cancelled.
            var created = await _library.CreateCategoryAsync(name, CancellationToken.None).ConfigureAwait(true);
            if (created.IsFailure)
            {
                Status = ErrorText.For(created.Error);
                return;
            }

            Status = null;

            // A row under the current filter would hide the new category; drop the filter once,
            // say so once, and show them all.
            _filter = null;
            OnPropertyChanged(nameof(EmptyMessage));

            // The filter is already null here, so the reload shows every category and the new one
            // is guaranteed a row for Select to find.
            await LoadAsync(CancellationToken.None).ConfigureAwait(true);
            // Must follow the reload, because Show replaces every row object.
            Select(created.Value);
            // Raised only after the list is rebuilt and selected, so the caller clearing its box
            // finds the filter already null.
            FilterCleared?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception)
        {
            MediaLog.CommandFailed(_logger, exception);
            Status = Text.Get("Common_CategoryCreateFailed");
        }
    }

    /// <summary>Raised once when the filter had to be dropped for a category to show — the caller
    /// clears its box without walking back into this seam.</summary>
    public event EventHandler? FilterCleared;

    [RelayCommand]
    private async Task RenameAsync(MediaCategoryItemViewModel? item)
    {
        if (item is null)
        {
            return;
        }

        try
        {
            var name = _dialogs.RequestText(
                Text.Get("Common_RenameCategory"), Text.Get("Common_CategoryName"), Text.Get("Common_Rename"), item.Name, MediaLibraryRules.MaxNameLength);
            if (name is null)
            {
                return;
            }

            var renamed = await _library.RenameCategoryAsync(item.Id, name, CancellationToken.None).ConfigureAwait(true);
            // The list is reloaded on failure too, so it reflects what the library holds either
            // way.
            Status = renamed.IsFailure ? ErrorText.For(renamed.Error) : null;
            await LoadAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            MediaLog.CommandFailed(_logger, exception);
            Status = Text.Get("Common_CategoryRenameFailed");
        }
    }

    [RelayCommand]
    private async Task DeleteAsync(MediaCategoryItemViewModel? item)
    {
        if (item is null)
        {
            return;
        }

        try
        {
            // The count is part of the consequence, not decorative: it says out loud that the
            // category's contents leave the library, not just the label.
            var consequence = item.Category.ItemCount == 0
                ? Text.Get("Media_CategoryEmpty")
                : Text.Format("Media_CategoryDeleteMessage", item.CountLabel);

            if (!_dialogs.Confirm(Text.Format("Common_DeleteQuestion", item.Name), consequence, Text.Get("Common_Delete")))
            {
                return;
            }

            var deleted = await _library.DeleteCategoryAsync(item.Id, CancellationToken.None).ConfigureAwait(true);
            if (deleted.IsFailure)
            {
                Status = ErrorText.For(deleted.Error);
                return;
            }

            // The category is gone; a loop on any of its files would play a name no row can stop.
            _playback.Withdraw(deleted.Value);

            // And the files leave with it — their bytes, not just their names.
            foreach (var fileName in deleted.Value)
            {
                // A failure here stops the loop and lands in the catch below, skipping the
                // remaining files and the reload.
                await _files.DeleteAsync(fileName, CancellationToken.None).ConfigureAwait(true);
            }

            Status = null;
            // Cleared before the reload so Show does not try to keep an id that no longer exists.
            if (Selected?.Id == item.Id)
            {
                Selected = null;
            }

            await LoadAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            MediaLog.CommandFailed(_logger, exception);
            Status = Text.Get("Common_CategoryDeleteFailed");
        }
    }

    private void Show(long? keep)
    {
        var visible = _all.Where(category => MediaSearch.Matches(category.Name, _filter)).Select(category => new MediaCategoryItemViewModel(category)).ToArray();

        Items.Clear();
        foreach (var item in visible)
        {
            Items.Add(item);
        }

        IsEmpty = Items.Count == 0;

        // Rows are rebuilt as new objects on every call, so the selection is carried over by id,
        // not by reference.
        var kept = keep is long id ? Items.FirstOrDefault(item => item.Id == id) : null;
        // Under a filter nothing is chosen in place of a vanished selection, so a hidden category
        // is never swapped for an arbitrary visible one; with no filter the first row takes its
        // place.
        Selected = kept ?? (_filter is null ? Items.FirstOrDefault() : null);
    }
}
