using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Language;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Localization;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Miletec.Features.Songs.Library;

/// <summary>The library's pager: one page of title rows, the selection, search, and nothing else.</summary>
/// <remarks>
/// Rows are loaded a page at a time; each further page is appended to <see cref="Items"/>. A search
/// resets the page, counts the matches and loads the first page again.
/// </remarks>
public sealed partial class SongLibraryViewModel : ObservableObject
{
    /// <summary>Rows loaded per page.</summary>
    public const int PageSize = 200;

    /// <summary>How long typing rests before the query runs.</summary>
    private static readonly TimeSpan SettleBeforeSearching = TimeSpan.FromMilliseconds(180);

    private readonly ISongRepository _repository;
    private readonly ITanglishTableStore _tanglish;
    private readonly ILogger<SongLibraryViewModel> _logger;
    private readonly DispatcherTimer _settle;
    private SongQuery _query = SongQuery.All;
    private SongCursor? _nextCursor;
    private CancellationTokenSource? _running;

    public SongLibraryViewModel(ISongRepository repository, ITanglishTableStore tanglish, ILogger<SongLibraryViewModel> logger)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _tanglish = tanglish ?? throw new ArgumentNullException(nameof(tanglish));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _settle = new DispatcherTimer(DispatcherPriority.Input) { Interval = SettleBeforeSearching };
        _settle.Tick += (_, _) =>
        {
            _settle.Stop();
            _ = SearchAsync();
        };

        _tanglish.Changed += (_, _) => _settle.Dispatcher.BeginInvoke(() =>
        {
            if (IsSearching)
            {
                _settle.Stop();
                _settle.Start();
            }
        });
    }

    /// <summary>The pages loaded so far; "Load more" appends the next one.</summary>
    public ObservableCollection<SongListItem> Items { get; } = [];

    /// <summary>Raised with the chosen row whenever <see cref="SelectedSong"/> changes.</summary>
    public event EventHandler<SongListItem?>? SelectionChanged;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    private bool _isLoading;

    [ObservableProperty]
    private SongListItem? _selectedSong;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CountLabel))]
    private long _totalCount;

    [ObservableProperty]
    private bool _hasMore;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSearching))]
    [NotifyPropertyChangedFor(nameof(EmptyMessage))]
    private string _searchText = string.Empty;

    public bool IsEmpty => Items.Count == 0 && !IsLoading;

    /// <summary>Whether the reader has typed anything. Drives the change between "none yet" and "no match".</summary>
    public bool IsSearching => !string.IsNullOrWhiteSpace(SearchText);

    /// <summary>The centre text — distinguishes an empty library from an empty result so neither misleads.</summary>
    public string EmptyMessage => IsSearching ? Text.Get("Songs_NoMatch") : Text.Get("Songs_NoneYet");

    /// <summary>Truthful label: while searching it counts the matches, not the whole catalogue.</summary>
    public string CountLabel => TotalCount switch
    {
        0 when IsSearching => Text.Get("Songs_CountNoMatches"),
        0 => Text.Get("Songs_CountEmpty"),
        1 when IsSearching => Text.Get("Songs_CountOneMatch"),
        1 => Text.Get("Songs_CountOne"),
        _ when IsSearching => Text.Format("Songs_CountMatches", TotalCount),
        _ => Text.Format("Songs_Count", TotalCount),
    };

    partial void OnSearchTextChanged(string value)
    {
        // Restart the settle for every keystroke — restarting, not starting once, is the whole point.
        _settle.Stop();
        _settle.Start();
    }

    partial void OnSelectedSongChanged(SongListItem? value) => SelectionChanged?.Invoke(this, value);

    [RelayCommand]
    public void ClearSearch() => SearchText = string.Empty;

    [RelayCommand]
    public Task ReloadAsync(CancellationToken cancellationToken) => LoadAsync(reset: true, cancellationToken);

    [RelayCommand(CanExecute = nameof(CanLoadMore))]
    public Task LoadMoreAsync(CancellationToken cancellationToken) => LoadAsync(reset: false, cancellationToken);

    /// <summary>Selects the row with the given id, if it is among the loaded rows.</summary>
    public void Select(long songId)
    {
        foreach (SongListItem row in Items)
        {
            if (row.Id != songId)
            {
                continue;
            }

            SelectedSong = row;
            return;
        }
    }

    /// <summary>Drops the selection, leaving the loaded rows as they are.</summary>
    public void ClearSelection() => SelectedSong = null;

    private bool CanLoadMore() => HasMore && !IsLoading;

    /// <summary>Re-folds the query once the settle elapses or Tanglish changes, then reloads from the top.</summary>
    private async Task SearchAsync()
    {
        string typed = SearchText;
        TanglishTable tanglish = TanglishTable.Default;

        try
        {
            tanglish = await _tanglish.GetAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Searching still works without the vocabulary — it merely cannot spell a transliteration.
            SongsLog.LibraryFailed(_logger, ex);
        }

        if (!string.Equals(typed, SearchText, StringComparison.Ordinal))
        {
            return;
        }

        _query = SongQuery.Parse(typed, tanglish);
        await LoadAsync(reset: true, CancellationToken.None).ConfigureAwait(true);
    }

    private async Task LoadAsync(bool reset, CancellationToken cancellationToken)
    {
        if (reset)
        {
            Supersede();
        }
        else if (IsLoading)
        {
            return;
        }

        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _running = linked;
        CancellationToken token = linked.Token;

        IsLoading = true;
        LoadMoreCommand.NotifyCanExecuteChanged();

        try
        {
            if (reset)
            {
                Items.Clear();
                _nextCursor = null;
                HasMore = false;
                SelectedSong = null;
                TotalCount = await _repository.CountAsync(_query, token).ConfigureAwait(true);
                OnPropertyChanged(nameof(CountLabel));
            }

            SongPage page = await _repository.ListTitlesAsync(_query, _nextCursor, PageSize, token).ConfigureAwait(true);
            if (token.IsCancellationRequested)
            {
                // A newer load won; it replaces these rows.
                return;
            }

            foreach (SongListItem row in page.Items)
            {
                Items.Add(row);
            }

            _nextCursor = page.NextCursor;
            HasMore = page.HasMore;
            ErrorMessage = null;

            SongsLog.PageLoaded(_logger, page.Items.Count, Items.Count, TotalCount);
        }
        catch (OperationCanceledException)
        {
            // A newer load won; it replaces these rows.
        }
        catch (Exception ex)
        {
            SongsLog.LibraryFailed(_logger, ex);
            ErrorMessage = Text.Get("Songs_LibraryReadFailed");
        }
        finally
        {
            if (ReferenceEquals(_running, linked))
            {
                _running = null;
                IsLoading = false;
                LoadMoreCommand.NotifyCanExecuteChanged();
            }

            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    /// <summary>
    /// Cancels the running load ahead of a load that replaces the present contents.
    /// </summary>
    private void Supersede()
    {
        CancellationTokenSource? superseded = _running;
        _running = null;

        if (superseded is { IsCancellationRequested: false })
        {
            superseded.Cancel();
        }
    }
}
