/*
 * Loads the current library from the shelf, lists its books, and turns a chosen book into a
 * chapter list and a chosen chapter into an asynchronous chapter load. Once a chapter loads, it
 * selects a verse from a pending target, from the live verse or from the first verse. The search
 * box drives two paths together: Describe tries to parse a reference and sets the hint, and
 * SearchWordsAsync runs a delayed word search unless the text parsed as a reference. One
 * cancellation source for chapter loads and another for word searches let a newer request cancel
 * an older one. Reference checks against the shown library drop results from a library replaced
 * during an await.
 */
namespace Miletec.Features.Bible.Browser;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Bible;
using Miletec.Core.Language;
using Miletec.Core.Live;
using Miletec.Core.Primitives;
using Miletec.Features.Shared.Localization;

/// <summary>
/// Browses the current translation by book, chapter and verse, reads typed references,
/// searches verses by their words and sends a chosen verse live.
/// </summary>
public sealed partial class BibleBrowserViewModel : ObservableObject
{
    /// <summary>
    /// Each change of the search text cancels the previous search, so only text left unchanged for
    /// 250 ms reaches the word index.
    /// </summary>
    private static readonly TimeSpan SettleBeforeSearching = TimeSpan.FromMilliseconds(250);

    private readonly IBibleShelf _shelf;
    private readonly ILiveScripture _scripture;
    private readonly ITanglishTableStore _tanglish;
    private readonly IBibleWordSearch _words;
    private readonly ILogger<BibleBrowserViewModel> _logger;
    /// <summary>
    /// Captured in the constructor; when it is null, Post runs event handlers inline on whatever
    /// thread raised the event.
    /// </summary>
    private readonly SynchronizationContext? _ui;

    /// <summary>
    /// Source of the running chapter load; CancelPending cancels it, and the load that created it
    /// disposes it in its own finally.
    /// </summary>
    private CancellationTokenSource? _pending;
    /// <summary>
    /// Source of the running word search; CancelWords both cancels and disposes it.
    /// </summary>
    private CancellationTokenSource? _searching;
    /// <summary>
    /// Set by Describe to whether the current text parsed as a reference; while true, word searches
    /// are skipped and word hints do not overwrite the reference hint.
    /// </summary>
    private bool _isReference;
    /// <summary>
    /// Text the shown word hits belong to; GoToReference opens a hit only when this equals the
    /// current text, so hits left from earlier text are never opened.
    /// </summary>
    private string? _hitsFor;
    /// <summary>
    /// The library whose books and chapters are on screen; it is compared by reference after each
    /// await to detect that another library replaced it.
    /// </summary>
    private IBibleLibrary? _library;
    /// <summary>
    /// Set only while code assigns SelectedTranslation, so OnSelectedTranslationChanged does not
    /// treat that assignment as a user choice and call ChooseAsync.
    /// </summary>
    private bool _showingTranslation;
    private TanglishTable _table = TanglishTable.Default;
    /// <summary>
    /// Verse to select once the matching chapter is shown; TakeWanted consumes it at most once.
    /// </summary>
    private (int Book, int Chapter, int Verse)? _wanted;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedLanguage))]
    private BibleTranslation? _selectedTranslation;

    [ObservableProperty]
    private IReadOnlyList<BibleBook> _books = Array.Empty<BibleBook>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBook))]
    [NotifyPropertyChangedFor(nameof(VerseHeading))]
    [NotifyPropertyChangedFor(nameof(VersesPrompt))]
    private BibleBook? _selectedBook;

    [ObservableProperty]
    private IReadOnlyList<int> _chapters = Array.Empty<int>();

    [ObservableProperty]
    private int? _selectedChapter;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChapter))]
    [NotifyPropertyChangedFor(nameof(Verses))]
    [NotifyPropertyChangedFor(nameof(VerseHeading))]
    [NotifyPropertyChangedFor(nameof(VerseCountLabel))]
    private BibleChapter? _chapter;

    [ObservableProperty]
    private BibleVerse? _selectedVerse;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _searchHint = string.Empty;

    [ObservableProperty]
    private bool _searchHintIsError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WordCountLabel))]
    private IReadOnlyList<BibleWordHit> _wordHits = Array.Empty<BibleWordHit>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WordCountLabel))]
    private int _wordTotal;

    [ObservableProperty]
    private bool _isShowingWords;

    [ObservableProperty]
    private BibleWordHit? _selectedWordHit;

    /// <summary>Creates the browser over the shelf, the live scripture and the word search.</summary>
    public BibleBrowserViewModel(
        IBibleShelf shelf,
        ILiveScripture scripture,
        ITanglishTableStore tanglish,
        IBibleWordSearch words,
        ILogger<BibleBrowserViewModel> logger)
    {
        _shelf = shelf ?? throw new ArgumentNullException(nameof(shelf));
        _scripture = scripture ?? throw new ArgumentNullException(nameof(scripture));
        _tanglish = tanglish ?? throw new ArgumentNullException(nameof(tanglish));
        _words = words ?? throw new ArgumentNullException(nameof(words));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ui = SynchronizationContext.Current;

        // A table change re-reads the table and re-runs reference parsing and word search with it;
        // a shelf change checks whether the current library was replaced.
        _tanglish.Changed += (_, _) => Post(() => _ = ReadTableAsync());
        // Not posted: OnScriptureChanged runs on the thread that raised the event.
        _scripture.Changed += OnScriptureChanged;
        _shelf.Changed += (_, _) => Post(() => _ = ShowChosenAsync());
    }

    public IReadOnlyList<BibleTranslation> Translations => _shelf.Translations;

    /// <summary>
    /// The picker is offered only when the shelf holds two or more translations.
    /// </summary>
    public bool CanChooseTranslation => _shelf.Translations.Count > 1;

    public bool HasBook => SelectedBook is not null;

    public bool HasChapter => Chapter is not null;

    public string? SelectedLanguage =>
        SelectedTranslation is { } translation ? BibleLanguageNames.For(translation) : null;

    public IReadOnlyList<BibleVerse> Verses => Chapter?.Verses ?? Array.Empty<BibleVerse>();

    public string VerseHeading => Chapter?.Title ?? SelectedBook?.Name ?? Text.Get("Bible_Verses");

    /// <summary>
    /// No chapter gives an empty label, a one-verse chapter gives the single-verse text, and a
    /// 31-verse chapter passes 31 to the count format.
    /// </summary>
    public string VerseCountLabel => Chapter?.Verses.Count switch
    {
        null => string.Empty,
        1 => Text.Get("Bible_OneVerse"),
        int count => Text.Format("Bible_VerseCount", count),
    };

    /// <summary>
    /// Zero and one are matched before the cap case, so a total of 1 reads as one verse. With 50
    /// hits kept out of a total of 120, the label formats Bible_FirstOf with 50 and 120.
    /// </summary>
    public string WordCountLabel => WordTotal switch
    {
        0 => Text.Get("Bible_NoneFound"),
        1 => Text.Get("Bible_OneVerse"),
        _ when WordTotal > WordHits.Count => Text.Format("Bible_FirstOf", WordHits.Count, WordTotal),
        _ => Text.Format("Bible_VerseCount", WordTotal),
    };

    public string VersesPrompt => SelectedBook is not null
        ? Text.Get("Bible_ChooseChapter")
        : Text.Get("Bible_ChooseBookChapter");

    [RelayCommand]
    private async Task OpenAsync(CancellationToken cancellationToken)
    {
        // Loads only once; after a failed load Books is still empty, so the next call tries again.
        if (Books.Count > 0)
        {
            return;
        }

        try
        {
            var library = await _shelf.GetCurrentAsync(cancellationToken).ConfigureAwait(true);
            // False when the book list failed or another library replaced this one during the
            // load; either way the table is not read.
            if (!await ShowLibraryAsync(library, cancellationToken).ConfigureAwait(true))
            {
                return;
            }

            await ReadTableAsync().ConfigureAwait(true);
            Describe(SearchText);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation above leaves the state as it is; any other failure is logged and shown
            // as the unavailable error.
            BibleLog.BrowseFailed(_logger, ex);
            ErrorMessage = ErrorText.For(BibleErrors.Unavailable);
        }
    }

    private async Task<bool> ShowLibraryAsync(IBibleLibrary library, CancellationToken cancellationToken)
    {
        // Set before the await so a later call can replace it, which the check below detects.
        _library = library;
        ShowTranslation(library.Translation);

        var books = await library.ListBooksAsync(cancellationToken).ConfigureAwait(true);
        // Another ShowLibraryAsync changed _library while the books were listed, so this result is
        // stale and nothing is touched.
        if (!ReferenceEquals(_library, library))
        {
            return false;
        }

        // Clearing the book runs OnSelectedBookChanged, which cancels any chapter load and clears
        // the chapters, chapter and verse.
        SelectedBook = null;
        if (books.IsFailure)
        {
            BibleLog.BooksUnavailable(_logger);
            Books = Array.Empty<BibleBook>();
            ErrorMessage = ErrorText.For(books.Error);
            return false;
        }

        Books = books.Value;
        ErrorMessage = null;
        return true;
    }

    private void ShowTranslation(BibleTranslation translation)
    {
        // The finally resets the flag even if a change handler throws.
        _showingTranslation = true;
        try
        {
            SelectedTranslation = translation;
        }
        finally
        {
            _showingTranslation = false;
        }
    }

    private async Task ChooseAsync(BibleTranslation translation)
    {
        try
        {
            // A success changes no view state here; the displayed library is swapped only in
            // ShowChosenAsync, which runs on the shelf's Changed event.
            var result = await _shelf.ChooseAsync(translation, CancellationToken.None).ConfigureAwait(true);
            if (result.IsFailure)
            {
                ErrorMessage = ErrorText.For(result.Error);
                // On failure the picker returns to the translation still shown, through
                // ShowTranslation so that it does not loop back into ChooseAsync.
                if (_library is { } library)
                {
                    ShowTranslation(library.Translation);
                }
            }
        }
        catch (Exception ex)
        {
            BibleLog.BrowseFailed(_logger, ex);
            ErrorMessage = ErrorText.For(BibleErrors.Unavailable);
        }
    }

    private async Task ShowChosenAsync()
    {
        try
        {
            var library = await _shelf.GetCurrentAsync(CancellationToken.None).ConfigureAwait(true);
            // Same library instance as on screen: the event brought no new library.
            if (ReferenceEquals(library, _library))
            {
                return;
            }

            // Before OpenAsync has shown anything, only the picker follows the shelf; books are
            // left for OpenAsync to load.
            if (_library is null)
            {
                ShowTranslation(library.Translation);
                return;
            }

            (int Book, int? Chapter, int? Verse)? place = SelectedBook is { } book
                ? (book.Number, SelectedChapter, SelectedVerse?.Number)
                : null;

            // The place above is captured first because ShowLibraryAsync clears the book, chapter
            // and verse. The running search and chapter load are cancelled because their results
            // belong to the old library.
            CancelWords();
            CancelPending();
            if (!await ShowLibraryAsync(library, CancellationToken.None).ConfigureAwait(true))
            {
                return;
            }

            BibleLog.TranslationShown(_logger, library.Translation.Code);
            if (place is { } found)
            {
                // Reopens the same book, chapter and verse numbers in the new translation; if that
                // book number is not among the new books, GoTo changes nothing.
                GoTo(found.Book, found.Chapter, found.Verse);
            }

            Describe(SearchText);
            // Parsing and word search depend on Books, so both run again for the text already
            // typed.
            _ = SearchWordsAsync(SearchText);
        }
        catch (Exception ex)
        {
            BibleLog.BrowseFailed(_logger, ex);
            ErrorMessage = ErrorText.For(BibleErrors.Unavailable);
        }
    }

    [RelayCommand]
    private void GoLive(BibleVerse? verse)
    {
        verse ??= SelectedVerse;
        // The verse must be the same instance as one in the shown chapter; a verse kept from
        // another chapter is ignored.
        if (verse is null
            || Chapter is not { } chapter
            || !chapter.Verses.Any(item => ReferenceEquals(item, verse)))
        {
            return;
        }

        // The selection moves only when the live scripture accepted the verse.
        if (!_scripture.Show(chapter, verse.Number))
        {
            return;
        }

        SelectedVerse = verse;
        BibleLog.VerseSentLive(_logger, chapter.Book.Number, chapter.Number, verse.Number);
    }

    [RelayCommand]
    private void GoToReference()
    {
        // Describe also refreshes the hint; a parsed reference navigates and skips the word hits.
        if (Describe(SearchText) is { IsSuccess: true } parsed)
        {
            var reference = parsed.Value;
            GoTo(reference.Book.Number, reference.Chapter, reference.Verse);
            return;
        }

        // Otherwise Enter opens the selected hit or the first one, but only when the hits were
        // found for exactly the current text.
        if (IsShowingWords && string.Equals(_hitsFor, SearchText, StringComparison.Ordinal))
        {
            var hit = SelectedWordHit ?? (WordHits.Count > 0 ? WordHits[0] : null);
            if (hit is not null)
            {
                OpenWordHit(hit);
            }
        }
    }

    [RelayCommand]
    private void OpenWordHit(BibleWordHit? hit)
    {
        hit ??= SelectedWordHit;
        if (hit is null)
        {
            return;
        }

        // Cancels any search still running so a late result cannot reopen the list after the jump.
        CancelWords();
        IsShowingWords = false;
        GoTo(hit.Book.Number, hit.Chapter, hit.Verse.Number);
    }

    [RelayCommand]
    private void CloseWords()
    {
        CancelWords();
        IsShowingWords = false;
    }

    private void CancelWords()
    {
        // The field is cleared before cancelling, so a second call finds nothing and a search
        // checking its own token sees the cancellation.
        var searching = _searching;
        _searching = null;
        if (searching is null)
        {
            return;
        }

        searching.Cancel();
        searching.Dispose();
    }

    private void GoTo(int bookNumber, int? chapterNumber, int? verseNumber)
    {
        // An unknown book number leaves the view unchanged.
        var book = Books.FirstOrDefault(item => item.Number == bookNumber);
        if (book is null)
        {
            return;
        }

        if (!Equals(SelectedBook, book))
        {
            SelectedBook = book;
        }

        // Without a chapter number the book stays chosen and the chapter selection is cleared.
        if (chapterNumber is not int chapterWanted)
        {
            SelectedChapter = null;
            return;
        }

        // Set before SelectedChapter changes, because that change starts LoadChapterAsync, which
        // reads _wanted when the chapter arrives.
        _wanted = verseNumber is int verseWanted ? (book.Number, chapterWanted, verseWanted) : null;

        // Assigning the same chapter again raises no change and loads nothing, so the verse is
        // taken straight from the shown chapter. If that chapter is still loading, _wanted stays
        // for the load to take.
        if (SelectedChapter == chapterWanted)
        {
            if (Chapter is { } shown && shown.Book.Number == book.Number && shown.Number == chapterWanted)
            {
                var verse = TakeWanted(shown);
                if (verse is not null)
                {
                    SelectedVerse = verse;
                }
            }

            return;
        }

        SelectedChapter = chapterWanted;
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchText = string.Empty;
    }

    private async Task SearchWordsAsync(string text)
    {
        CancelWords();
        // Text that parsed as a reference, text that is not words, or no books yet clear any word
        // results.
        if (!IsWords(text) || _isReference || Books.Count == 0)
        {
            WordHits = Array.Empty<BibleWordHit>();
            WordTotal = 0;
            _hitsFor = null;
            IsShowingWords = false;
            return;
        }

        // Stored before the first await so that the next call's CancelWords cancels this search.
        var searching = new CancellationTokenSource();
        _searching = searching;
        var token = searching.Token;
        try
        {
            // Cancellation during this delay throws and ends in the silent catch below.
            await Task.Delay(SettleBeforeSearching, token).ConfigureAwait(true);
            // The preparing hint appears only when the index still has to be built.
            if (!_words.IsReady)
            {
                ShowWordHint(Text.Get("Bible_Preparing"), false);
            }

            var index = await _words.GetAsync(token).ConfigureAwait(true);
            // Checked after each await because a newer search may have cancelled this one and now
            // owns the display.
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (index.IsFailure)
            {
                ShowWordHint(ErrorText.For(index.Error), true);
                return;
            }

            // Copied to a local so the background Find uses one table even if ReadTableAsync
            // replaces _table meanwhile.
            var table = _table;
            var found = await Task.Run(() => index.Value.Find(text, table, BibleWordIndex.MaxHits), token).ConfigureAwait(true);
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (found.IsFailure)
            {
                WordHits = Array.Empty<BibleWordHit>();
                WordTotal = 0;
                _hitsFor = null;
                IsShowingWords = false;
                ShowWordHint(ErrorText.For(found.Error), true);
                return;
            }

            WordHits = found.Value.Hits;
            WordTotal = found.Value.Total;
            _hitsFor = text;
            // The old selection belonged to the previous hits.
            SelectedWordHit = null;
            IsShowingWords = true;
            // WordCountLabel is read after WordHits and WordTotal are set, so the hint matches the
            // new results.
            ShowWordHint(
                found.Value.Total == 0 ? Text.Get("Bible_NoWords") : Text.Format("Bible_FoundIn", WordCountLabel),
                false);
            BibleLog.WordsSearched(_logger, found.Value.Total);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            BibleLog.BrowseFailed(_logger, ex);
            ShowWordHint(ErrorText.For(BibleErrors.Unavailable), true);
        }
    }

    private void ShowWordHint(string hint, bool isError)
    {
        // While the text is a reference, the reference hint owns SearchHint and word hints are
        // dropped.
        if (_isReference)
        {
            return;
        }

        SearchHint = hint;
        SearchHintIsError = isError;
    }

    /// <summary>
    /// Words need a letter and no ASCII digit: "light" qualifies, while "Genesis 1", "123" and
    /// blank text do not.
    /// </summary>
    private static bool IsWords(string text) =>
        !string.IsNullOrWhiteSpace(text)
        && text.Any(char.IsLetter)
        && !text.Any(char.IsAsciiDigit);

    private Result<BibleReference>? Describe(string text)
    {
        // Blank text or no books clears the hint and returns null, so GoToReference does nothing.
        if (string.IsNullOrWhiteSpace(text) || Books.Count == 0)
        {
            _isReference = false;
            SearchHint = string.Empty;
            SearchHintIsError = false;
            return null;
        }

        var result = BibleReference.Parse(text, Books, _table);
        _isReference = result.IsSuccess;
        // A failed parse of word-like text such as "love" leaves the hint to the word search
        // instead of showing a parse error.
        if (result.IsFailure && IsWords(text))
        {
            return result;
        }

        // Otherwise the hint shows the parsed reference's display text or the parse error, flagged
        // as an error.
        SearchHint = result.IsSuccess ? result.Value.Display : ErrorText.For(result.Error);
        SearchHintIsError = result.IsFailure;
        return result;
    }

    private async Task ReadTableAsync()
    {
        try
        {
            // On failure the previous table stays in use, and parsing and search still run again
            // below.
            _table = await _tanglish.GetAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            BibleLog.BrowseFailed(_logger, ex);
        }

        Describe(SearchText);
        _ = SearchWordsAsync(SearchText);
    }

    /// <summary>
    /// Runs inline without a captured context; otherwise queues the action on the UI context so
    /// handlers raised on other threads touch properties there.
    /// </summary>
    private void Post(Action action)
    {
        if (_ui is null)
        {
            action();
            return;
        }

        _ui.Post(_ => action(), null);
    }

    /// <summary>
    /// Returns a verse only when the target matches this chapter. Once the chapter matches, the
    /// target is cleared even if the verse is missing: asking for verse 40 in a 31-verse chapter
    /// shows the no-such-verse error and returns null.
    /// </summary>
    private BibleVerse? TakeWanted(BibleChapter chapter)
    {
        if (_wanted is not { } wanted
            || wanted.Book != chapter.Book.Number
            || wanted.Chapter != chapter.Number)
        {
            return null;
        }

        _wanted = null;
        var verse = chapter.Verses.FirstOrDefault(item => item.Number == wanted.Verse);
        if (verse is not null)
        {
            return verse;
        }

        SearchHint = ErrorText.For(BibleErrors.NoSuchVerse(chapter));
        SearchHintIsError = true;
        return null;
    }

    private async Task LoadChapterAsync(BibleBook book, int number)
    {
        // Any earlier load is cancelled before this one starts.
        CancelPending();
        var library = _library;
        if (library is null)
        {
            return;
        }

        var source = new CancellationTokenSource();
        _pending = source;
        try
        {
            var result = await library.ReadChapterAsync(book.Number, number, source.Token).ConfigureAwait(true);
            // Dropped when a newer load cancelled this one or another library replaced this one
            // during the read.
            if (source.IsCancellationRequested || !ReferenceEquals(library, _library))
            {
                return;
            }

            if (result.IsFailure)
            {
                Chapter = null;
                ErrorMessage = ErrorText.For(result.Error);
                return;
            }

            Chapter = result.Value;
            ErrorMessage = null;
            // Verse choice in order: the pending target, then the live verse if it lies in this
            // chapter, then the first verse; an empty chapter selects nothing.
            SelectedVerse = TakeWanted(result.Value)
                ?? LiveVerseIn(result.Value)
                ?? (result.Value.Verses.Count > 0 ? result.Value.Verses[0] : null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            BibleLog.BrowseFailed(_logger, ex);
            // The error is shown only when this load was not superseded.
            if (!source.IsCancellationRequested)
            {
                ErrorMessage = ErrorText.For(BibleErrors.Unavailable);
            }
        }
        finally
        {
            // Cleared only if the field still points at this load, since a newer load may already
            // have replaced it.
            if (ReferenceEquals(_pending, source))
            {
                _pending = null;
            }

            source.Dispose();
        }
    }

    /// <summary>
    /// The selection follows the live verse only when the shown chapter contains it.
    /// </summary>
    private void OnScriptureChanged(object? sender, EventArgs e)
    {
        if (Chapter is { } chapter && LiveVerseIn(chapter) is { } verse)
        {
            SelectedVerse = verse;
        }
    }

    private BibleVerse? LiveVerseIn(BibleChapter chapter)
    {
        var live = _scripture.Current;
        if (live is null || live.Book != chapter.Book.Number || live.Chapter != chapter.Number)
        {
            return null;
        }

        return chapter.Verses.FirstOrDefault(verse => verse.Number == live.Number);
    }

    private void CancelPending()
    {
        // Cancels without disposing; the LoadChapterAsync call that created the source disposes it
        // in its finally.
        var pending = _pending;
        _pending = null;
        if (pending is not null && !pending.IsCancellationRequested)
        {
            pending.Cancel();
        }
    }

    partial void OnSelectedTranslationChanged(BibleTranslation? value)
    {
        // Code-set values, null and the translation already shown do not start a choice on the
        // shelf.
        if (_showingTranslation || value is null || Equals(value, _library?.Translation))
        {
            return;
        }

        _ = ChooseAsync(value);
    }

    partial void OnSelectedBookChanged(BibleBook? value)
    {
        // A book with a ChapterCount of 3 yields chapters 1, 2 and 3; clearing SelectedChapter
        // also runs OnSelectedChapterChanged, which cancels again.
        CancelPending();
        SelectedChapter = null;
        Chapter = null;
        SelectedVerse = null;
        Chapters = value is not null ? [.. Enumerable.Range(1, value.ChapterCount)] : Array.Empty<int>();
    }

    partial void OnSelectedChapterChanged(int? value)
    {
        // With no chapter or no book, only the running load is cancelled.
        if (value is not int number || SelectedBook is not { } book)
        {
            CancelPending();
            return;
        }

        _ = LoadChapterAsync(book, number);
    }

    partial void OnSearchTextChanged(string value)
    {
        // Every change reparses and restarts the word search; the delay inside SearchWordsAsync
        // limits how often the index is queried.
        Describe(value);
        _ = SearchWordsAsync(value);
    }
}
