/*
 * Lazily builds one word index from the shelf's current library and shares it between callers. A
 * lock guards the library and task pair so that concurrent callers await the same build. A shelf
 * change clears that pair, which makes the next GetAsync start a new build. Failures come back as
 * failed Results, not as thrown exceptions.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Miletec.Core.Bible;
using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Bible;

/// <summary>
/// Builds the in-memory search index for whichever translation is currently active. The build
/// reads every verse of the active translation, so it runs once and is cached. The cache tracks
/// the active library: a translation switch discards the stale index.
/// </summary>
public sealed class BibleWordSearch : IBibleWordSearch
{
    private readonly IBibleShelf shelf;
    private readonly ILogger<BibleWordSearch> logger;
    private readonly Lock gate = new();
    /// <summary>
    /// The library the cached task was built from, compared by reference with the shelf's current
    /// library.
    /// </summary>
    private IBibleLibrary? library;
    private Task<Result<BibleWordIndex>>? building;

    /// <summary>Creates a new instance of <see cref="BibleWordSearch"/>.</summary>
    public BibleWordSearch(IBibleShelf shelf, ILogger<BibleWordSearch> logger)
    {
        this.shelf = shelf ?? throw new ArgumentNullException(nameof(shelf));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        shelf.Changed += OnShelfChanged;
    }

    /// <inheritdoc/>
    public bool IsReady
    {
        get
        {
            using Lock.Scope scope = gate.EnterScope();
            // False while a build is still running, after it failed, or after Invalidate cleared
            // the task.
            return building is { IsCompletedSuccessfully: true, Result.IsSuccess: true };
        }
    }

    /// <inheritdoc/>
    public async Task<Result<BibleWordIndex>> GetAsync(CancellationToken cancellationToken)
    {
        IBibleLibrary current = await shelf.GetCurrentAsync(cancellationToken).ConfigureAwait(false);
        Task<Result<BibleWordIndex>> build;
        using (Lock.Scope scope = gate.EnterScope())
        {
            // A failed build is retried rather than cached.
            if (building is null || library != current || building.IsCompleted && !building.Result.IsSuccess)
            {
                library = current;
                building = Task.Run(() => BuildAsync(current));
            }
            build = building;
        }
        // Cancelling stops only this caller's wait; the shared build keeps running, which is why
        // BuildAsync reads with CancellationToken.None.
        return await build.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    private void OnShelfChanged(object? sender, EventArgs args) => Invalidate();

    private void Invalidate()
    {
        using Lock.Scope scope = gate.EnterScope();
        library = null;
        // A build still in flight finishes for callers already awaiting it, but it is no longer
        // cached.
        building = null;
    }

    private async Task<Result<BibleWordIndex>> BuildAsync(IBibleLibrary source)
    {
        long start = Stopwatch.GetTimestamp();
        try
        {
            Result<IReadOnlyList<BibleBook>> books = await source.ListBooksAsync(CancellationToken.None).ConfigureAwait(false);
            if (books.IsFailure)
            {
                return Result<BibleWordIndex>.Failure(books.Error);
            }

            List<BibleChapter> chapters = [];
            foreach (BibleBook book in books.Value)
            {
                // Chapters are numbered from 1 up to ChapterCount inclusive, so a count of 3 reads
                // 1, 2 and 3, and a count of 0 reads none.
                for (int chapter = 1; chapter <= book.ChapterCount; chapter++)
                {
                    Result<BibleChapter> read = await source.ReadChapterAsync(book.Number, chapter, CancellationToken.None).ConfigureAwait(false);
                    if (read.IsFailure)
                    {
                        // The first chapter that fails to read aborts the whole build, and
                        // GetAsync retries it on its next call.
                        return Result<BibleWordIndex>.Failure(read.Error);
                    }
                    chapters.Add(read.Value);
                }
            }

            BibleWordIndex index = BibleWordIndex.Build(chapters);
            long elapsed = (long)Stopwatch.GetElapsedTime(start).TotalMilliseconds;
            BibleLogMessages.LogWordIndexBuilt(logger, source.Translation.Code, index.VerseCount, index.SoundCount, elapsed);
            return Result<BibleWordIndex>.Success(index);
        }
        catch (Exception exception)
        {
            // Any exception is logged and turned into the Unavailable error, so the cached task
            // never faults.
            BibleLogMessages.LogWordIndexFailed(logger, exception);
            return Result<BibleWordIndex>.Failure(BibleErrors.Unavailable);
        }
    }
}
