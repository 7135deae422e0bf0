using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.MediaLibrary;
using Miletec.Features.Media.Categories;
using Miletec.Features.Media.Library;
using Miletec.Features.Shared.Output;

namespace Miletec.Features.Media;

/// <summary>
/// The Media page: a categories tree and a library beside it, with the
/// output panel underneath. Opening it loads the categories; choosing
/// one lists its assets.
/// </summary>
public sealed partial class MediaViewModel : ObservableObject, IDisposable
{
    /// <summary>How long the search waits for a pause in typing.</summary>
    private static readonly TimeSpan SearchPause = TimeSpan.FromMilliseconds(250);

    private readonly ILogger<MediaViewModel> _logger;
    private CancellationTokenSource? _typing;
    private bool _opened;

    /// <summary>The pattern the library list filters by on name and category.</summary>
    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>Creates the page.</summary>
    public MediaViewModel(
        MediaCategoriesViewModel categories,
        MediaLibraryViewModel library,
        OutputPanelViewModel output,
        ILogger<MediaViewModel> logger)
    {
        Categories = categories ?? throw new ArgumentNullException(nameof(categories));
        Library = library ?? throw new ArgumentNullException(nameof(library));
        Output = output ?? throw new ArgumentNullException(nameof(output));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Picking a category, or clearing the search, re-shows the library.
        Categories.SelectionChanged += (_, _) => _ = ShowSelectedAsync();
        // Setting SearchText runs OnSearchTextChanged, and with an empty pattern that shows the
        // selected category again.
        Categories.FilterCleared += (_, _) => SearchText = string.Empty;

        // Adding media or a category changes counts: reload the categories.
        Library.Changed += (_, _) => _ = Categories.LoadAsync();
    }

    /// <summary>The categories tree and the search field.</summary>
    public MediaCategoriesViewModel Categories { get; }

    /// <summary>The library of the selected category, or of the search.</summary>
    public MediaLibraryViewModel Library { get; }

    /// <summary>The panel of longer operations and their results.</summary>
    public OutputPanelViewModel Output { get; }

    /// <summary>Loads the categories when the page opens and shows the first one.</summary>
    [RelayCommand]
    private async Task OpenAsync()
    {
        try
        {
            // Always refresh the categories, so media added since the last visit
            // shows up.
            await Categories.LoadAsync();
            // Only the first open shows the selection. Later opens keep whatever search or
            // category is on screen. If LoadAsync throws, the flag stays unset and the next open
            // tries again.
            if (!_opened)
            {
                _opened = true;
                await ShowSelectedAsync();
            }
        }
        catch (Exception exception)
        {
            // The command logs the error rather than throwing it, so a failed load leaves the page
            // empty but still usable.
            MediaLog.LoadFailed(_logger, exception);
        }
    }

    /// <summary>Stops the pending search when the session ends.</summary>
    public void Dispose()
    {
        // Cancelling stops a search that is still waiting out its pause from running after the
        // page is disposed.
        _typing?.Cancel();
        _typing?.Dispose();
        _typing = null;
        Library.Dispose();
    }

    /// <summary>The clear button beside the search field.</summary>
    [RelayCommand]
    private void ClearSearch() => SearchText = string.Empty;

    /// <summary>Re-runs the search — or the selection, when the field empties.</summary>
    partial void OnSearchTextChanged(string value) => _ = SearchAfterPauseAsync(value);

    private async Task SearchAfterPauseAsync(string typed)
    {
        // Each keystroke cancels the previous wait, so only the last text typed within 250 ms
        // reaches the search.
        _typing?.Cancel();
        _typing?.Dispose();
        _typing = new CancellationTokenSource();
        // The token is copied before awaiting, because a later keystroke replaces _typing.
        var token = _typing.Token;

        try
        {
            var pattern = MediaSearch.Normalize(typed);
            // An empty pattern skips the pause, so clearing the field shows the category at once.
            if (pattern is not null)
            {
                await Task.Delay(SearchPause, token);
            }

            Categories.Filter(pattern);
            if (pattern is null)
            {
                await ShowSelectedAsync();
                return;
            }

            await Library.SearchAsync(pattern);
        }
        catch (OperationCanceledException)
        {
            // Typing went on — the pause search it superseded was discarded.
        }
        catch (Exception exception)
        {
            MediaLog.CommandFailed(_logger, exception);
        }
    }

    private async Task ShowSelectedAsync()
    {
        // The selection was cleared by a search: that is a filter, not "nothing
        // chosen" — leave the shown results where they are.
        if (Categories.Selected is null && MediaSearch.Normalize(SearchText) is not null)
        {
            // A null selection with live search text comes from the filter; showing nothing here
            // would wipe the search results.
            return;
        }

        try
        {
            // The selection may be null here, and the library receives it as it is.
            await Library.ShowCategoryAsync(Categories.Selected?.Category);
        }
        catch (Exception exception)
        {
            MediaLog.LoadFailed(_logger, exception);
        }
    }
}
