/*
 * Lets the user keep picture and video backgrounds in categories and pick one for each screen.
 * Categories, items and screens are read from repositories into observable lists. Selecting a
 * category starts an item load, and the loaded rows get thumbnails afterwards. Selecting a screen
 * marks which listed item is that screen's current background. Imports copy each chosen file into
 * the media store and then record it as an item, one file at a time, with progress, cancellation
 * and a per-category limit. Changes that can alter what a screen shows re-read the screens and
 * raise the design signal; exceptions are logged and, like failed results, end up as ErrorMessage
 * text instead of propagating.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Backgrounds;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Media;

namespace Miletec.Features.Backgrounds;

/// <summary>
///     Keeps picture and video backgrounds in categories and assigns one to each screen.
///     A missing file is still listed but marked, and it is not applied to a screen.
/// </summary>
public sealed partial class BackgroundsViewModel : ObservableObject
{
    private readonly IBackgroundRepository _repository;
    private readonly IMediaStore _media;
    private readonly IVideoPosters _posters;
    private readonly IScreenRepository _screens;
    private readonly IDialogService _dialogs;
    private readonly IBackgroundDialogs _picker;
    private readonly IScreenDesignSignal _design;
    private readonly ILogger<BackgroundsViewModel> _logger;

    // Video posters already extracted, keyed by file name. Pruned to the shown category so it
    // holds only the posters currently listed.
    private readonly Dictionary<string, ImageSource> _pictures = new(StringComparer.Ordinal);
    /// <summary>
    /// Raised while an import runs. Its change re-queries AddMediaCommand and CancelImportCommand,
    /// so adding is disabled and cancelling is enabled for exactly that span.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddMediaCommand))]
    [NotifyCanExecuteChangedFor(nameof(CancelImportCommand))]
    private bool _isBusy;

    /// <summary>
    /// Fraction of the file now being imported, fed by the media store's progress reports. It is
    /// reset to 0 before each file and after the import.
    /// </summary>
    [ObservableProperty]
    private double _importProgress;

    [ObservableProperty]
    private string _importLabel = string.Empty;
    /// <summary>
    /// Setting this starts a fresh item load through OnSelectedCategoryChanged and re-queries the
    /// commands that need a category.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    [NotifyCanExecuteChangedFor(nameof(RenameCategoryCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCategoryCommand))]
    [NotifyCanExecuteChangedFor(nameof(AddMediaCommand))]
    private BackgroundCategory? _selectedCategory;
    /// <summary>
    /// Changing it re-marks which listed item is this screen's background.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ClearBackgroundCommand))]
    private Screen? _selectedScreen;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private string? _errorMessage;
    /// <summary>
    /// Source for the import in progress, linked to the command's token. It is set only inside
    /// ImportAsync and is null otherwise, so CancelImport has nothing to cancel between imports.
    /// </summary>
    private CancellationTokenSource? _import;

    // Bumped on every item load so a superseded load does not add its rows.
    private int _itemsLoad;

    public BackgroundsViewModel(IBackgroundRepository repository, IMediaStore media, IVideoPosters posters,
        IScreenRepository screens, IDialogService dialogs, IBackgroundDialogs picker, IScreenDesignSignal design,
        ILogger<BackgroundsViewModel> logger)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _media = media ?? throw new ArgumentNullException(nameof(media));
        _posters = posters ?? throw new ArgumentNullException(nameof(posters));
        _screens = screens ?? throw new ArgumentNullException(nameof(screens));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _picker = picker ?? throw new ArgumentNullException(nameof(picker));
        _design = design ?? throw new ArgumentNullException(nameof(design));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // The count label depends only on Items, so every add, remove or clear re-announces it.
        // HasNoItems is not tied to this event and is raised by LoadItemsAsync instead.
        Items.CollectionChanged += (_, _) => OnPropertyChanged(nameof(CountLabel));
    }

    /// <summary>Exposed for tests.</summary>
    internal int CachedPictures => _pictures.Count;

    /// <summary>
    /// These lists are rebuilt in place by the refresh methods, so bindings keep the same
    /// collection instances.
    /// </summary>
    public ObservableCollection<BackgroundCategory> Categories { get; } = [];

    public ObservableCollection<BackgroundItemViewModel> Items { get; } = [];

    public ObservableCollection<Screen> Screens { get; } = [];

    // Read once at construction rather than on every access.
    public string EmptyCategoriesMessage { get; } = Text.Get("Common_NoCategories");

    public string EmptyItemsMessage { get; } = Text.Get("Bg_EmptyCategory");

    public string NoSelectionMessage { get; } = Text.Get("Bg_ChooseCategory");

    public string LimitsMessage { get; } = Text.Get("Bg_Limits");

    /// <summary>
    /// Falls back to the section name when no category is chosen, and is re-announced through
    /// NotifyPropertyChangedFor on the selected category.
    /// </summary>
    public string Title => SelectedCategory?.Name ?? Text.Get("Nav_Backgrounds");

    /// <summary>Shown apart from the card so an empty category reads as empty, not broken.</summary>
    public string CountLabel => Items.Count switch
    {
        0 => Text.Get("Songs_CountEmpty"),
        1 => Text.Get("Bg_One"),
        var n => Text.Format("Bg_Count", n)
    };

    /// <summary>
    /// Raised by RefreshCategoriesAsync after the list is rebuilt, not by collection changes.
    /// </summary>
    public bool HasNoCategories => Categories.Count == 0;

    /// <summary>
    /// False while nothing is selected, so the empty-category message and the choose-a-category
    /// message never both apply.
    /// </summary>
    public bool HasNoItems => SelectedCategory is not null && Items.Count == 0;

    public bool HasNoSelection => SelectedCategory is null;

    partial void OnSelectedCategoryChanged(BackgroundCategory? value)
    {
        // Not awaited: LoadItemsAsync catches its own failures, and its load counter discards rows
        // from a load that a later selection overtook.
        _ = LoadItemsAsync(value);
        OnPropertyChanged(nameof(HasNoSelection));
    }

    partial void OnSelectedScreenChanged(Screen? value)
    {
        MarkCurrent();
    }

    [RelayCommand]
    private async Task OpenAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Screens are re-read on each open. Categories are read only while the list is still
            // empty, so later opens keep the current category and its loaded items.
            await RefreshScreensAsync(cancellationToken).ConfigureAwait(true);
            if (Categories.Count == 0) await RefreshCategoriesAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Leaving mid-load.
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Bg_ReadFailed");
        }
    }

    [RelayCommand]
    private async Task CreateCategoryAsync(CancellationToken cancellationToken)
    {
        try
        {
            // A null name means the dialog was dismissed. The validation maximum is passed to the
            // dialog as its length limit.
            var name =
                _dialogs.RequestText(Text.Get("Common_NewCategory"), Text.Get("Common_CategoryName"),
                    Text.Get("Common_Create"), maxLength: BackgroundValidation.MaxNameLength);
            if (name is null) return;

            var created = await _repository.CreateCategoryAsync(name, cancellationToken).ConfigureAwait(true);
            if (created.IsFailure)
            {
                ErrorMessage = ErrorText.For(created.Error);
                return;
            }

            // The repository returns the new category's id; after the refresh that id is selected,
            // which starts the category's item load.
            BackgroundsLog.CategoryCreated(_logger, created.Value);
            await RefreshCategoriesAsync(cancellationToken).ConfigureAwait(true);
            SelectCategory(created.Value);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Common_CategoryCreateFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedCategory))]
    private async Task RenameCategoryAsync(CancellationToken cancellationToken)
    {
        try
        {
            var category = SelectedCategory;
            if (category is null) return;

            var name = _dialogs.RequestText(Text.Get("Common_RenameCategory"), Text.Get("Common_CategoryName"),
                Text.Get("Common_Save"), category.Name, BackgroundValidation.MaxNameLength);
            if (name is null) return;

            var result = await _repository.RenameCategoryAsync(category.Id, name, cancellationToken)
                .ConfigureAwait(true);
            if (result.IsFailure)
            {
                ErrorMessage = ErrorText.For(result.Error);
                return;
            }

            // The refresh already tries to keep the same id. If the id is gone, SelectCategory
            // keeps whatever the refresh chose.
            await RefreshCategoriesAsync(cancellationToken).ConfigureAwait(true);
            SelectCategory(category.Id);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Common_CategoryRenameFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedCategory))]
    private async Task DeleteCategoryAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Captured once, so the dialog, the delete and the status message all use the same
            // category even if the selection changes during an await.
            var category = SelectedCategory;
            if (category is null) return;

            // The message states how many backgrounds go with the category, taken from its
            // ItemCount as last listed.
            if (!_dialogs.Confirm(Text.Get("Common_DeleteCategory"),
                    Text.Format("Bg_DeleteCategoryMessage", category.Name, BackgroundCount.Label(category.ItemCount)),
                    Text.Get("Common_DeleteCategory")))
                return;

            // On success the result carries the file names of the category's items, which are then
            // removed from the media store one by one.
            var deleted = await _repository.DeleteCategoryAsync(category.Id, cancellationToken).ConfigureAwait(true);
            if (deleted.IsFailure)
            {
                ErrorMessage = ErrorText.For(deleted.Error);
                return;
            }

            // Only once the row is gone, so a failed delete does not orphan still-used media.
            foreach (var fileName in deleted.Value)
                await _media.DeleteAsync(fileName, cancellationToken).ConfigureAwait(true);

            // A deleted background cannot stay a screen's choice, so the screens are re-read
            // and the design change is signalled.
            BackgroundsLog.CategoryDeleted(_logger, category.Id);
            // With no selection, the refresh below has no id to keep and so picks the first
            // remaining category, or none.
            SelectedCategory = null;
            Items.Clear();
            await RefreshCategoriesAsync(cancellationToken).ConfigureAwait(true);
            await RefreshScreensAsync(cancellationToken).ConfigureAwait(true);
            _design.NotifyChanged();

            StatusMessage = Text.Format("Common_DeletedQuoted", category.Name);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Common_CategoryDeleteFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(CanAddMedia))]
    private async Task AddMediaAsync(CancellationToken cancellationToken)
    {
        try
        {
            var category = SelectedCategory;
            if (category is null) return;

            // An empty list means the picker was cancelled or nothing was chosen.
            var chosen = _picker.RequestMediaFiles();
            if (chosen.Count == 0) return;

            // An oversized selection is refused up front; a file that cannot be added comes
            // back on its own, so the rest of a long import is not thrown away over one file.
            if (chosen.Count > BackgroundValidation.MaxFilesPerImport)
            {
                StatusMessage = null;
                ErrorMessage = ErrorText.For(BackgroundValidation.TooManyFiles);
                return;
            }

            // The category captured above is passed on, and its ItemCount sets how many files can
            // still fit.
            await ImportAsync(category, chosen, cancellationToken).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage =
                Text.Get("Common_FilesAddFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancelImport))]
    private void CancelImport()
    {
        // Only signals. ImportAsync notices between files, or when the media store's copy throws,
        // and still reports what was already added.
        _import?.Cancel();
    }

    private async Task ImportAsync(BackgroundCategory category, IReadOnlyList<string> chosen,
        CancellationToken cancellationToken)
    {
        // Linked so that either the command's own token or CancelImport stops the loop; it is
        // disposed in the outer finally.
        var import = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        try
        {
            _import = import;
            IsBusy = true;
            ErrorMessage = null;
            StatusMessage = chosen.Count == 1
                ? Text.Get("Bg_Importing")
                : Text.Format("Bg_ImportingCount", chosen.Count);

            // Room left in the category, based on its last listed count and never below zero. For
            // example, a count two under the limit gives room 2.
            var room = Math.Max(0, BackgroundValidation.MaxItemsPerCategory - category.ItemCount);
            var added = 0;
            var refused = 0;
            var stopped = false;
            Error? firstRefusal = null;
            try
            {
                for (var i = 0; i < chosen.Count; i++)
                {
                    // Checked before each file, so a cancel that arrives during the record step
                    // takes effect at the next file.
                    if (import.IsCancellationRequested)
                    {
                        stopped = true;
                        break;
                    }

                    // Once the category is full, every remaining file is refused.
                    if (added >= room)
                    {
                        // For example, with room 2 and five files, files 0 and 1 are added. At i =
                        // 2 the remaining 5 - 2 = 3 are counted as refused in one step, so added
                        // plus refused equals the number chosen.
                        firstRefusal ??= BackgroundValidation.ItemLimitReached;
                        refused += chosen.Count - i;
                        break;
                    }

                    var label = BackgroundValidation.CleanFileLabel(Path.GetFileNameWithoutExtension(chosen[i]));
                    ImportLabel = Text.Format("Media_Adding", label, i + 1, chosen.Count);
                    // Restarted per file: the bar counts the file under the cursor, since a copy or a
                    // video poster is what actually waits.
                    ImportProgress = 0;
                    // Progress<T> posts its callback through the context captured here, the UI
                    // thread, so the bar can be set directly.
                    var reporter = new Progress<double>(fraction => ImportProgress = fraction);
                    Result<StoredMedia> copied;
                    try
                    {
                        // Only a cancellation of this import ends the loop quietly. Any other
                        // OperationCanceledException leaves through the finally and reaches the
                        // command's handler.
                        copied = await _media.ImportAsync(chosen[i], reporter, import.Token).ConfigureAwait(true);
                    }
                    catch (OperationCanceledException) when (import.IsCancellationRequested)
                    {
                        stopped = true;
                        break;
                    }

                    // A refused file is counted and skipped; only the first error is kept for
                    // ErrorMessage.
                    if (copied.IsFailure)
                    {
                        firstRefusal ??= copied.Error;
                        ++refused;
                        continue;
                    }

                    var stored = copied.Value;
                    // Recorded with no token, so a cancel that arrives after the copy cannot leave
                    // the copied file without its row.
                    var recorded = await _repository
                        .AddItemAsync(category.Id, stored.SuggestedName, stored.Kind, stored.FileName,
                            stored.SizeBytes, CancellationToken.None)
                        .ConfigureAwait(true);
                    if (recorded.IsFailure)
                    {
                        // An orphaned copy would otherwise sit in the folder forever, untracked.
                        await _media.DeleteAsync(stored.FileName, CancellationToken.None).ConfigureAwait(true);
                        firstRefusal ??= recorded.Error;
                        ++refused;
                        continue;
                    }

                    ++added;
                    BackgroundsLog.MediaAdded(_logger, category.Id, recorded.Value, stored.Kind);
                }
            }
            finally
            {
                // Runs even when an exception leaves the loop, so the busy state and the progress
                // bar are always reset.
                _import = null;
                IsBusy = false;
                ImportProgress = 0;
                ImportLabel = string.Empty;
            }

            // Reads the new item counts and selects the target category again by id, which reloads
            // its items.
            await RefreshCategoriesAsync(cancellationToken).ConfigureAwait(true);
            SelectCategory(category.Id);

            // The summary gives the counts, and the error text explains only the first refusal.
            StatusMessage = Summary(added, refused, chosen.Count, stopped);
            ErrorMessage = firstRefusal is { } refusal ? ErrorText.For(refusal) : null;
        }
        finally
        {
            import.Dispose();
        }
    }

    // Distinguishes a stopped import from refused files, so the summary says which and the
    // counts add up.
    private static string Summary(int added, int refused, int chosen, bool stopped)
    {
        // When nothing was handled before the stop, it gets its own message; cancelling during the
        // first copy is one example.
        if (stopped && added == 0 && refused == 0) return Text.Get("Media_StoppedNone");

        // The format receives added, chosen and refused in that order. For example, 3 added and 2
        // refused out of 5 uses the refused variant with the values 3, 5 and 2.
        var text = string.Format(CultureInfo.CurrentCulture,
            refused == 0 ? Text.Get("Bg_Added") : Text.Get("Bg_AddedRefused"), added, chosen,
            refused);
        // A stopped run appends a note about the untouched rest. For example, if 2 of 5 were added
        // before a cancel, 3 were neither added nor refused.
        return stopped ? $"{text} {Text.Get("Media_StoppedRest")}" : text;
    }

    [RelayCommand]
    private async Task DeleteItemAsync(BackgroundItemViewModel item)
    {
        try
        {
            if (item is null) return;

            if (!_dialogs.Confirm(Text.Get("Bg_Delete"),
                    Text.Format("Bg_DeleteMessage", item.Name),
                    Text.Get("Bg_Delete")))
                return;

            // No token is used here because the command passes only the item. The result carries
            // the removed item's file name.
            var removed = await _repository.DeleteItemAsync(item.Id, CancellationToken.None).ConfigureAwait(true);
            if (removed.IsFailure)
            {
                ErrorMessage = ErrorText.For(removed.Error);
                return;
            }

            // As with a category, the file is deleted only after its row is gone.
            await _media.DeleteAsync(removed.Value, CancellationToken.None).ConfigureAwait(true);

            BackgroundsLog.MediaDeleted(_logger, item.Id);
            await RefreshCategoriesAsync(CancellationToken.None).ConfigureAwait(true);
            // Re-selecting the same category shows its list and count without the item. The
            // screens are re-read because the deleted item may have been a screen's background.
            if (SelectedCategory is { } category) SelectCategory(category.Id);
            await RefreshScreensAsync(CancellationToken.None).ConfigureAwait(true);
            _design.NotifyChanged();

            StatusMessage = Text.Format("Common_DeletedQuoted", item.Name);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Bg_DeleteFailed");
        }
    }

    [RelayCommand]
    private async Task UseAsync(BackgroundItemViewModel item)
    {
        try
        {
            if (item is null) return;
            // The selected screen is the target; when no screens are listed, there is nothing to
            // apply to.
            if (SelectedScreen is not { } screen)
            {
                ErrorMessage = Text.Get("Bg_AddScreenFirst");
                return;
            }

            // A missing file cannot be shown, so it is not applied to a screen.
            if (item.IsMissing)
            {
                ErrorMessage = Text.Get("Bg_FileMissing");
                return;
            }

            // Writes the item id as the screen's background. Re-reading the screens then updates
            // the selected screen's background id and the current marks.
            var result =
                await _screens.SetBackgroundAsync(screen.Id, item.Id, CancellationToken.None).ConfigureAwait(true);
            if (result.IsFailure)
            {
                ErrorMessage = ErrorText.For(result.Error);
                return;
            }

            BackgroundsLog.BackgroundApplied(_logger, screen.Id, item.Id);
            await RefreshScreensAsync(CancellationToken.None).ConfigureAwait(true);
            _design.NotifyChanged();

            StatusMessage = Text.Format("Bg_NowBackground", item.Name, screen.Name);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Bg_SetFailed");
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedScreen))]
    private async Task ClearBackgroundAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (SelectedScreen is not { } screen) return;

            // A null item id clears the screen's background.
            var result = await _screens.SetBackgroundAsync(screen.Id, null, cancellationToken)
                .ConfigureAwait(true);
            if (result.IsFailure)
            {
                ErrorMessage = ErrorText.For(result.Error);
                return;
            }

            BackgroundsLog.BackgroundCleared(_logger, screen.Id);
            await RefreshScreensAsync(cancellationToken).ConfigureAwait(true);
            _design.NotifyChanged();

            StatusMessage = Text.Format("Bg_NoBackground", screen.Name);
            ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage = Text.Get("Bg_ClearFailed");
        }
    }

    /// <summary>
    /// Used as CanExecute for the category and screen commands, and re-queried through the
    /// NotifyCanExecuteChangedFor attributes on the backing fields.
    /// </summary>
    private bool HasSelectedCategory()
    {
        return SelectedCategory is not null;
    }

    private bool HasSelectedScreen()
    {
        return SelectedScreen is not null;
    }

    /// <summary>
    /// Also false during an import, so a second import cannot start while _import is in use.
    /// </summary>
    private bool CanAddMedia()
    {
        return SelectedCategory is not null && !IsBusy;
    }

    private bool CanCancelImport()
    {
        return IsBusy;
    }

    private async Task RefreshCategoriesAsync(CancellationToken cancellationToken)
    {
        var categories = await _repository.ListCategoriesAsync(cancellationToken).ConfigureAwait(true);
        // The current id is read before the rebuild so that the same category can be found again
        // in the new list. If it is gone, the first category is used, or null when none exist.
        var chosen = SelectedCategory?.Id;
        Categories.Clear();
        foreach (var category in categories) Categories.Add(category);
        OnPropertyChanged(nameof(HasNoCategories));

        // For example, with categories of ids 4 and 7 and 7 selected, 7 stays chosen. Once 7 is
        // deleted, 4 becomes the selection.
        var selected = categories.FirstOrDefault(category => (chosen.HasValue && category.Id == chosen.Value))
                       ?? (categories.Count > 0 ? categories[0] : null);

        // Assigning the same instance raises no change, so the items are reloaded directly.
        if (SelectedCategory == selected)
            await LoadItemsAsync(selected).ConfigureAwait(true);
        else
            SelectedCategory = selected;
    }

    private async Task RefreshScreensAsync(CancellationToken cancellationToken)
    {
        // A multiview is synthesized from its members and owns no background of its own,
        // so offering it would let the media be written to a screen it can never show on.
        IReadOnlyList<Screen> screens =
        [
            .. (await _screens.ListAsync(cancellationToken).ConfigureAwait(true))
            .Where(screen => !screen.IsMultiview)
        ];
        // Same keep-by-id rule as for categories: the previous screen stays selected if it is
        // still listed, otherwise the first screen is used, otherwise null.
        var chosen = SelectedScreen?.Id;
        Screens.Clear();
        foreach (var screen in screens) Screens.Add(screen);

        var current = screens.Count > 0 ? screens[0] : null;
        SelectedScreen = screens.FirstOrDefault(screen => (chosen.HasValue && screen.Id == chosen.Value)) ?? current;
        // Called directly because an assignment that raises no change does not run
        // OnSelectedScreenChanged, yet the re-read screen's background id may differ.
        MarkCurrent();
    }

    private void SelectCategory(long categoryId)
    {
        // Keeps the current selection when the id is not in the list.
        SelectedCategory = Categories.FirstOrDefault(category => category.Id == categoryId) ?? SelectedCategory;
    }

    private async Task LoadItemsAsync(BackgroundCategory? category)
    {
        // Each load takes a new number. After the await, a load that is no longer the latest
        // returns without adding rows, so quick category switching shows only the last category's
        // items.
        var load = ++_itemsLoad;
        // Cleared at once, so the old category's rows disappear while the new ones are being read.
        Items.Clear();
        if (category is null)
        {
            OnPropertyChanged(nameof(HasNoItems));
            return;
        }

        try
        {
            var items = await _repository.ListItemsAsync(category.Id, CancellationToken.None)
                .ConfigureAwait(true);
            if (load != _itemsLoad) return;
            foreach (var item in items)
            {
                // Each row is given the resolved path of its file in the media store.
                Items.Add(new BackgroundItemViewModel(item, _media.ResolvePath(item.FileName)));
            }

            // Marks the rows against the selected screen now that they exist; a mark set earlier
            // would have had no rows to touch.
            MarkCurrent();
            OnPropertyChanged(nameof(HasNoItems));
            ErrorMessage = null;

            // Thumbnails are filled in once the list shows: pictures are decoded small, videos
            // get an extracted poster.
            await ShowPicturesAsync(category.Id).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            BackgroundsLog.BackgroundsFailed(_logger, exception);
            ErrorMessage =
                Text.Get("Common_CategoryReadFailed");
        }
    }

    private async Task ShowPicturesAsync(long categoryId)
    {
        // Two passes run, pictures first and videos second. ToList takes a snapshot because a
        // category switch during an await clears and refills Items.
        foreach (var item in Items
                     .Where(card => !card.IsVideo && !card.IsMissing && card.Thumbnail is null)
                     .ToList())
        {
            // Stops once another category is selected. The check is repeated after the decode, so
            // a late result is not applied after a switch.
            if (SelectedCategory?.Id != categoryId) return;

            // Decoded small and within bounds through the shared picture decoder.
            var preview = await Shared.Media.PictureDecoder
                .DecodeAsync(item.Path, PictureDecoder.TileBox, PictureDecoder.TileBox, BackgroundValidation.MaxImageSide, BackgroundValidation.MaxImagePixels, BitmapCreateOptions.None)
                .ConfigureAwait(true);
            if (SelectedCategory?.Id == categoryId) item.Thumbnail = preview;
        }

        // Pruned to the shown category so the cache cannot keep a poster for every video
        // ever opened.
        var shown = Items.Select(card => card.FileName).ToHashSet();
        foreach (var name in _pictures.Keys.Where(name => !shown.Contains(name)).ToList())
            _pictures.Remove(name);

        foreach (var item in Items.ToList())
        {
            if (SelectedCategory?.Id != categoryId) return;
            // Only videos whose file is present and that have no thumbnail yet get a poster. A
            // cached poster is reused without asking the poster source again.
            if (!item.IsVideo || item.IsMissing || item.Thumbnail is not null) continue;

            if (_pictures.TryGetValue(item.FileName, out var cached))
            {
                item.Thumbnail = cached;
                continue;
            }

            var poster = await _posters.GetAsync(item.FileName, CancellationToken.None).ConfigureAwait(true);
            // A video with no poster keeps no thumbnail and nothing is cached for it, so it is
            // asked for again on the next load.
            if (poster is null) continue;

            // Cached even if the category changed during the await; the next pruning drops it if
            // that file is no longer listed.
            _pictures[item.FileName] = poster;
            if (SelectedCategory?.Id == categoryId) item.Thumbnail = poster;
        }
    }

    private void MarkCurrent()
    {
        // Null when no screen is chosen or the screen has no background, in which case every row
        // is unmarked.
        var current = SelectedScreen?.BackgroundItemId;
        foreach (var item in Items) item.IsCurrent = current is long bound && bound == item.Id;
    }
}
