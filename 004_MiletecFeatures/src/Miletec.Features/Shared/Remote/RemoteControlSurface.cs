/*
 * Answers a phone remote's requests by reading songs, playlists and Bible text through the library
 * and by driving the live song output and live scripture. The library-backed methods catch every
 * exception, log it, and return an empty list, null, a refusal, Blank, or the unchanged current
 * view instead of throwing. Each change to what is shown runs on the dispatcher through OnUiAsync
 * together with the Snapshot that follows it. Because of that, the returned view always reflects
 * the state just set. Snapshot shows scripture when both a verse and its chapter are set, the song
 * deck when a slide is live, and Blank otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Miletec.Core.Bible;
using Miletec.Core.Live;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shared.Remote;

/// <summary>
/// The one place that turns the phone's requests into the operator's verbs. Serving songs searches
/// the library and playlists and shows a song's slides; serving scripture lists books, finds
/// references and verses, and shows a verse of a chapter. Every mutation of the operator's state
/// runs on the dispatcher thread, so the remote never interleaves with anything the operator is doing.
/// </summary>
public sealed class RemoteControlSurface : IRemoteControlSurface
{
    /// <summary>How many portions a listing may carry — enough to page, not enough to unbound a page.</summary>
    private const int MaxResults = 40;

    /// <summary>How many slides a whole deck may carry — the longest chapter is 176 verses.</summary>
    private const int MaxSlides = 200;

    private readonly IRemoteLibrary _library;
    private readonly ILiveOutput _live;
    private readonly ILiveScripture _scripture;
    private readonly ILogger<RemoteControlSurface> _logger;

    public RemoteControlSurface(
        IRemoteLibrary library,
        ILiveOutput live,
        ILiveScripture scripture,
        ILogger<RemoteControlSurface> logger)
    {
        _library = library ?? throw new System.ArgumentNullException(nameof(library));
        _live = live ?? throw new System.ArgumentNullException(nameof(live));
        _scripture = scripture ?? throw new System.ArgumentNullException(nameof(scripture));
        _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));

        // A change in either live source raises ViewChanged with this surface as sender and empty
        // args, so one subscriber hears both song and scripture changes.
        _live.Changed += (_, _) => ViewChanged?.Invoke(this, System.EventArgs.Empty);
        _scripture.Changed += (_, _) => ViewChanged?.Invoke(this, System.EventArgs.Empty);
    }

    public event System.EventHandler? ViewChanged;

    /// <summary>
    /// Snapshot reads the live sources, so even a plain read goes through the dispatcher like the
    /// mutations.
    /// </summary>
    public Task<RemoteView> ViewAsync(CancellationToken cancellationToken) => OnUiAsync(Snapshot, cancellationToken);

    public async Task<IReadOnlyList<RemoteSong>> SearchAsync(string text, CancellationToken cancellationToken)
    {
        try
        {
            // The Tanglish table is fetched on every search and passed with the raw text to
            // SongQuery.Parse. The page asks for MaxResults (40), which the library further clamps
            // to 1–500.
            var tanglish = await _library.TanglishAsync(cancellationToken).ConfigureAwait(false);
            var query = SongQuery.Parse(text, tanglish);
            var page = await _library.SearchSongsAsync(query, MaxResults, cancellationToken).ConfigureAwait(false);
            // Only id and title reach the phone; the rest of each listed song is dropped here.
            return [.. page.Items.Select(song => new RemoteSong(song.Id, song.Title))];
        }
        catch (System.Exception error)
        {
            // Any exception, cancellation included, is logged and turned into an empty list, so
            // callers never see this method throw.
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return System.Array.Empty<RemoteSong>();
        }
    }

    public async Task<IReadOnlyList<RemotePlaylist>> PlaylistsAsync(CancellationToken cancellationToken)
    {
        try
        {
            IReadOnlyList<Playlist> lists = await _library.PlaylistsAsync(cancellationToken).ConfigureAwait(false);
            return [.. lists.Select(list => new RemotePlaylist(list.Id, list.Name, list.SongCount))];
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return System.Array.Empty<RemotePlaylist>();
        }
    }

    public async Task<IReadOnlyList<RemoteSong>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken)
    {
        try
        {
            var songs = await _library.PlaylistSongsAsync(playlistId, cancellationToken).ConfigureAwait(false);
            return [.. songs.Select(song => new RemoteSong(song.Id, song.Title))];
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return System.Array.Empty<RemoteSong>();
        }
    }

    public async Task<RemoteView> PresentAsync(long songId, int slideNumber, CancellationToken cancellationToken)
    {
        try
        {
            var song = await _library.FindSongAsync(songId, cancellationToken).ConfigureAwait(false);
            // An unknown song id leaves the screen as it is and returns the current view, not
            // Blank.
            if (song is null)
            {
                return await ViewAsync(cancellationToken).ConfigureAwait(false);
            }

            // A song whose lyrics split into no slides is treated like a missing song: nothing is
            // shown and the current view comes back.
            var slides = SlideSplitter.ForShowing(song.Lyrics);
            if (slides.Count == 0)
            {
                return await ViewAsync(cancellationToken).ConfigureAwait(false);
            }

            var title = song.Title;
            // Keeps the requested slide inside the deck. For example, 0 becomes 1, and 9 on a
            // 5-slide deck becomes 5.
            var number = System.Math.Clamp(slideNumber, 1, slides.Count);
            return await OnUiAsync(
                    () =>
                    {
                        // Show and Snapshot run in one dispatcher call, so no other change can
                        // slip between them and the returned view matches what was just shown.
                        _live.Show(title, slides, number);
                        return Snapshot();
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            // A failure answers Blank, unlike the not-found paths above, which return the current
            // view.
            return RemoteView.Blank;
        }
    }

    /// <summary>
    /// This method has no catch, so an exception from the dispatcher or either live source reaches
    /// the caller through the returned task.
    /// </summary>
    public Task<RemoteView> StepAsync(RemoteStep step, CancellationToken cancellationToken) =>
        OnUiAsync(
            () =>
            {
                // Any step other than Next counts as a move backward.
                var forward = step == RemoteStep.Next;

                // Scripture takes the screen while a verse is there; the song deck otherwise.
                if (_scripture.Current is not null)
                {
                    if (forward)
                    {
                        _scripture.Next();
                    }
                    else
                    {
                        _scripture.Previous();
                    }
                }
                else if (forward)
                {
                    _live.Next();
                }
                else
                {
                    _live.Previous();
                }

                // The snapshot is taken after the move, so it reports whichever source actually
                // stepped.
                return Snapshot();
            },
            cancellationToken);

    public Task<RemoteView> SlideAsync(int number, CancellationToken cancellationToken) =>
        OnUiAsync(
            () =>
            {
                // A verse takes the screen while one is there: step to another of its own chapter there.
                if (_scripture.Current is not null && _scripture.Chapter is { } chapter)
                {
                    // The verse number goes to Show without a range check here.
                    _scripture.Show(chapter, number);
                }
                else if (_live.Current is { } current && number >= 1 && number <= _live.Deck.Count)
                {
                    // The song deck is re-shown under the live slide's title only for 1 ≤ number ≤
                    // Deck.Count. On a 5-slide deck, 0 or 6 changes nothing and the current view
                    // is returned.
                    _live.Show(current.SourceTitle, _live.Deck, number);
                }

                return Snapshot();
            },
            cancellationToken);

    public async Task<IReadOnlyList<RemoteBook>> BooksAsync(CancellationToken cancellationToken)
    {
        try
        {
            var library = await _library.BibleAsync(cancellationToken).ConfigureAwait(false);
            var listed = await library.ListBooksAsync(cancellationToken).ConfigureAwait(false);
            if (listed.IsFailure)
            {
                // A failed listing yields an empty list without logging; only exceptions are
                // logged.
                return System.Array.Empty<RemoteBook>();
            }

            // At most BibleText.BookCount books are sent, even if the library lists more.
            return
            [
                .. listed.Value.Take(BibleText.BookCount).Select(book => new RemoteBook(book.Number, book.Name, book.ChapterCount)),
            ];
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return System.Array.Empty<RemoteBook>();
        }
    }

    public async Task<RemoteFind> FindAsync(string text, CancellationToken cancellationToken)
    {
        try
        {
            var library = await _library.BibleAsync(cancellationToken).ConfigureAwait(false);
            var books = await library.ListBooksAsync(cancellationToken).ConfigureAwait(false);
            if (books.IsFailure)
            {
                // A failed book listing refuses with the error's text, since references cannot be
                // parsed without the book names.
                return RemoteFind.Refused(ErrorText.For(books.Error));
            }

            var tanglish = await _library.TanglishAsync(cancellationToken).ConfigureAwait(false);
            var parsed = BibleReference.Parse(text, books.Value, tanglish);
            if (parsed.IsFailure)
            {
                return RemoteFind.Refused(ErrorText.For(parsed.Error));
            }

            var reference = parsed.Value;
            // An absent chapter or verse is sent as 0. For example, a reference naming only a book
            // yields chapter 0 and verse 0.
            return new RemoteFind(true, reference.Display, reference.Book.Number, reference.Chapter ?? 0, reference.Verse ?? 0);
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            // An exception is reported to the phone as the Unavailable error, not as its own
            // message.
            return RemoteFind.Refused(ErrorText.For(BibleErrors.Unavailable));
        }
    }

    public async Task<RemoteVerses> SearchVersesAsync(string text, CancellationToken cancellationToken)
    {
        try
        {
            var index = await _library.BibleWordsAsync(cancellationToken).ConfigureAwait(false);
            if (index.IsFailure)
            {
                // Without a word index the search answers an empty result rather than an error.
                return RemoteVerses.None;
            }

            var tanglish = await _library.TanglishAsync(cancellationToken).ConfigureAwait(false);

            // A content search may be costly, so it runs off the dispatcher.
            var found = await Task.Run(() => index.Value.Find(text, tanglish, 30), cancellationToken)
                .ConfigureAwait(false);
            if (found.IsFailure)
            {
                // A failed search also answers empty and is not logged.
                return RemoteVerses.None;
            }

            var hits = found.Value;
            // The list holds only the hits returned, each with trimmed verse text. Total is passed
            // through as the search reported it, so it can exceed the list's length.
            List<RemoteVerse> projected = [.. hits.Hits.Select(hit => new RemoteVerse(
                hit.Book.Number,
                hit.Chapter,
                hit.Verse.Number,
                hit.Reference,
                RemoteView.Trim(hit.Verse.Text)))];
            return new RemoteVerses(projected, hits.Total);
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return RemoteVerses.None;
        }
    }

    public async Task<RemoteChapter?> ChapterAsync(int book, int chapter, CancellationToken cancellationToken)
    {
        try
        {
            var read = await ReadAsync(book, chapter, cancellationToken).ConfigureAwait(false);
            if (read is null)
            {
                // An out-of-range or unreadable chapter gives null.
                return null;
            }

            // At most MaxSlides (200) verses are sent, each trimmed.
            List<RemoteSlide> slides = [.. read.Verses.Take(MaxSlides).Select(verse => new RemoteSlide(verse.Number, RemoteView.Trim(verse.Text)))];
            return new RemoteChapter(read.Book.Number, read.Book.Name, read.Number, slides);
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return null;
        }
    }

    public async Task<RemoteView> PresentVerseAsync(
        int book,
        int chapter,
        int verse,
        CancellationToken cancellationToken)
    {
        try
        {
            var read = await ReadAsync(book, chapter, cancellationToken).ConfigureAwait(false);
            if (read is null)
            {
                // A chapter that cannot be read leaves the screen unchanged and returns the
                // current view.
                return await ViewAsync(cancellationToken).ConfigureAwait(false);
            }

            return await OnUiAsync(
                    () =>
                    {
                        // The chapter is read before switching to the dispatcher, so only Show and
                        // Snapshot run there. The verse number goes to Show unchecked.
                        _scripture.Show(read, verse);
                        return Snapshot();
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (System.Exception error)
        {
            RemoteSurfaceLog.RequestFailed(_logger, error);
            return RemoteView.Blank;
        }
    }

    /// <summary>
    /// Reads one chapter through the current Bible library; a book or chapter out of range reads nothing.
    /// </summary>
    private async Task<Miletec.Core.Bible.BibleChapter?> ReadAsync(int book, int chapter, CancellationToken cancellationToken)
    {
        // Out-of-range numbers return null before the library is touched. For example, book 0 or a
        // chapter above MaxChaptersPerBook. The check uses the largest chapter count of any book,
        // so a chapter past a given book's end is left to ReadChapterAsync's result.
        if (book is < 1 or > BibleText.BookCount
            || chapter is < 1 or > BibleText.MaxChaptersPerBook)
        {
            return null;
        }

        var library = await _library.BibleAsync(cancellationToken).ConfigureAwait(false);
        var read = await library.ReadChapterAsync(book, chapter, cancellationToken).ConfigureAwait(false);
        // A failed read becomes null, so callers test only for null.
        return read.IsSuccess ? read.Value : null;
    }

    /// <summary>What the phone should render — scripture when a verse is on, otherwise the song deck.</summary>
    private RemoteView Snapshot()
    {
        // Scripture is chosen only when both the verse and its chapter are set; a verse without a
        // chapter falls through to the song deck.
        if (_scripture.Current is { } verse && _scripture.Chapter is { } chapter)
        {
            // The slide list is the whole chapter, capped at 200 and trimmed, while the other
            // fields describe the live verse.
            List<RemoteSlide> slides = [.. chapter.Verses.Take(MaxSlides).Select(item => new RemoteSlide(item.Number, RemoteView.Trim(item.Text)))];
            return new RemoteView(RemoteLiveKind.Scripture, verse.Reference, verse.Number, verse.Count, verse.Text, slides);
        }

        if (_live.Current is not { } slide)
        {
            // With neither a verse nor a song slide live, the phone gets Blank.
            return RemoteView.Blank;
        }

        // The deck is capped at 200 slides with trimmed text. The live slide's own text is sent as
        // is.
        List<RemoteSlide> deck = [.. _live.Deck.Take(MaxSlides).Select(item => new RemoteSlide(item.Number, RemoteView.Trim(item.Text)))];
        return new RemoteView(RemoteLiveKind.Song, slide.SourceTitle, slide.Number, slide.Count, slide.Text, deck);
    }

    /// <summary>
    /// Runs work on the operator's dispatcher, or right here when already on it or when there is none.
    /// </summary>
    private static async Task<RemoteView> OnUiAsync(System.Func<RemoteView> work, CancellationToken cancellationToken)
    {
        // With no WPF Application, there is no dispatcher and the work runs inline.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            // On the dispatcher thread already, the work runs inline rather than being queued
            // behind itself.
            return work();
        }

        // Queued at Input priority; the token lets a call still waiting in the queue be dropped
        // before it runs.
        return await dispatcher.InvokeAsync(work, System.Windows.Threading.DispatcherPriority.Input, cancellationToken);
    }
}
