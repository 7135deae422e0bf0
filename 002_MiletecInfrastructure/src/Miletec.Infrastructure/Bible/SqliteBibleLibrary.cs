/*
 * Serves one Bible translation's chapters from a SQLite file, which is read whole, checked against
 * an expected SHA-256 hash and loaded as a read-only in-memory database. The first call to
 * ListBooksAsync or ReadChapterAsync starts one background load, and its result, success or
 * failure, goes to every later caller. The load scans the words table once and records each
 * chapter as a first wordId and a verse count; ReadChapterAsync then queries only that wordId
 * span. The file stream, connection and unmanaged database copy are shared state guarded by
 * disposalGate, while readGate allows one chapter query at a time and makes Dispose wait for it.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Bible;
using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Bible;

public sealed class SqliteBibleLibrary : IBibleLibrary, IDisposable
{
    /// <summary>
    /// Upper bound on the database file; a larger file is refused before any of it is read into
    /// memory.
    /// </summary>
    public const long MaxFileBytes = 64L * 1024 * 1024;
    /// <summary>
    /// Cap on rows the verse scan accepts; one row more fails the whole load.
    /// </summary>
    public const int MaxVerseRows = 40_000;

    /// <summary>
    /// Run right after deserialization: query_only blocks writes through this connection,
    /// trusted_schema OFF stops schema-defined functions and views from being treated as trusted,
    /// and cell_size_check makes SQLite verify cell sizes as pages are read.
    /// </summary>
    private const string ReadOnlySql =
        "PRAGMA query_only = ON;\r\n" +
        "PRAGMA trusted_schema = OFF;\r\n" +
        "PRAGMA cell_size_check = ON;";

    private const string BookNamesSql = "SELECT booknames FROM configuration LIMIT 1;";
    /// <summary>
    /// Each row is taken as one verse, and the ORDER BY gives BuildVerseIndex the wordId order its
    /// continuity checks depend on.
    /// </summary>
    private const string VerseScanSql = "SELECT wordId, bookNum, chNum, verseNum FROM words ORDER BY wordId;";
    private const string VerseTextSql =
        "SELECT verseNum, word\r\n" +
        "FROM words\r\n" +
        "WHERE wordId BETWEEN @first AND @last\r\n" +
        "ORDER BY wordId;";
    /// <summary>
    /// With pooling off, disposing the connection closes it instead of returning it to a pool,
    /// which ReleaseResources relies on before it frees nativeBuffer.
    /// </summary>
    private const string InMemoryConnectionString = "Data Source=:memory:;Pooling=False";

    private readonly BibleSource source;
    private readonly ILogger<SqliteBibleLibrary> logger;
    /// <summary>
    /// ExecutionAndPublication runs LoadAsync once, and the cached Task is never replaced, so a
    /// failed or faulted load is not retried.
    /// </summary>
    private readonly Lazy<Task<Result<Loaded>>> indexCache;
    private readonly Lock disposalGate = new();
    private readonly SemaphoreSlim readGate = new(1, 1); // One immutable connection is not a concurrency contract.

    /// <summary>
    /// Stays open from load until release; FileShare.Read lets others read the file but not open it
    /// for writing in the meantime.
    /// </summary>
    private FileStream? fileBytes;
    private SqliteConnection? database;
    /// <summary>
    /// Unmanaged memory that SQLite reads the deserialized database from; it must outlive database,
    /// and it is zero when nothing is allocated.
    /// </summary>
    private nint nativeBuffer;
    /// <summary>
    /// Volatile so that reads outside disposalGate see the write made by Dispose.
    /// </summary>
    private volatile bool isDisposed;

    public SqliteBibleLibrary(BibleSource source, ILogger<SqliteBibleLibrary> logger)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        indexCache = new Lazy<Task<Result<Loaded>>>(LoadAsync, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public BibleTranslation Translation => source.Translation;

    public async Task<Result<IReadOnlyList<BibleBook>>> ListBooksAsync(CancellationToken cancellationToken)
    {
        // WaitAsync lets this caller stop waiting on cancellation while the shared load keeps
        // running for others.
        Result<Loaded> loaded = await indexCache.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
        return loaded.IsSuccess
            ? Result<IReadOnlyList<BibleBook>>.Success(loaded.Value.Books)
            : Result<IReadOnlyList<BibleBook>>.Failure(loaded.Error);
    }

    public async Task<Result<BibleChapter>> ReadChapterAsync(int book, int chapter, CancellationToken cancellationToken)
    {
        Result<Loaded> loaded = await indexCache.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
        if (loaded.IsFailure)
        {
            return Result<BibleChapter>.Failure(loaded.Error);
        }

        // A disposed library answers Unavailable even though the cached index is still in memory.
        if (isDisposed)
        {
            return Result<BibleChapter>.Failure(BibleErrors.Unavailable);
        }

        Loaded library = loaded.Value;
        // Book and chapter are 1-based; book 0, or chapter 51 of a 50-chapter book, returns
        // NotFound without touching the database.
        if (book < 1 || book > library.Books.Count || chapter < 1 || chapter > library.Books[book - 1].ChapterCount)
        {
            return Result<BibleChapter>.Failure(BibleErrors.NotFound);
        }

        VerseRange range = library.Chapters[book - 1][chapter - 1];
        await readGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            SqliteConnection? connection = database;
            // Checked again inside the gate because Dispose may have run while this call waited;
            // Dispose takes the same gate before freeing, so the connection stays valid until
            // Release.
            if (isDisposed || connection is null)
            {
                return Result<BibleChapter>.Failure(BibleErrors.Unavailable);
            }

            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = VerseTextSql;
            _ = command.Parameters.Add("@first", SqliteType.Integer).Value = range.First;
            // Example: VerseRange(500, 3) binds @first 500 and @last 502.
            _ = command.Parameters.Add("@last", SqliteType.Integer).Value = range.First + range.Count - 1;
            List<BibleVerse> verses = new(range.Count);

            await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                int expected = verses.Count + 1;
                // Rows must carry verse numbers 1, 2, 3… in order, and no more than range.Count of
                // them; a gap, repeat, null or extra row refuses the read.
                if (expected > range.Count || reader.IsDBNull(0) || reader.GetInt64(0) != expected)
                {
                    return FailRead("chapter rows were discontinuous");
                }

                // A null word gives an empty verse rather than a failure.
                string text = reader.IsDBNull(1) ? string.Empty : BibleText.CleanVerse(reader.GetString(1));
                verses.Add(new BibleVerse(expected, text));
            }

            // Catches rows missing at the end, such as two rows for a three-verse range.
            return verses.Count == range.Count
                ? Result<BibleChapter>.Success(new BibleChapter(library.Books[book - 1], chapter, verses))
                : FailRead("chapter rows were discontinuous");
        }
        catch (SqliteException exception)
        {
            // SQLite errors are logged and reported as Unavailable; nothing is released, so later
            // reads can still run.
            BibleLogMessages.LogBibleReadFailed(logger, source.Translation.Code, exception);
            return Result<BibleChapter>.Failure(BibleErrors.Unavailable);
        }
        finally
        {
            _ = readGate.Release();
        }
    }

    public void Dispose()
    {
        // Only the first call gets past here, and the flag is set under disposalGate. LoadIndex
        // and OpenQueryOnlyIndex check it under the same lock, so each either backs out or has
        // already stored what ReleaseResources frees.
        lock (disposalGate)
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
        }

        // Waits for any chapter query in progress so the connection and buffer are not freed under
        // it.
        readGate.Wait();
        try
        {
            ReleaseResources();
        }
        finally
        {
            _ = readGate.Release();
        }
    }

    private Result<Loaded> LoadIndex()
    {
        long startedTicks = Stopwatch.GetTimestamp();
        string code = source.Translation.Code;

        // A missing file is logged as not installed and opens nothing.
        if (!File.Exists(source.Path))
        {
            BibleLogMessages.LogBibleNotInstalled(logger, code);
            return Result<Loaded>.Failure(BibleErrors.Unavailable);
        }

        try
        {
            FileStream bytes = new(
                source.Path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 64 * 1024,
                FileOptions.SequentialScan);

            lock (disposalGate)
            {
                if (isDisposed)
                {
                    bytes.Dispose();
                    return Result<Loaded>.Failure(BibleErrors.Unavailable);
                }

                fileBytes = bytes; // Kept alive until Dispose().
            }

            long fileLength = bytes.Length;

            // Example: a 0-byte file or one of 64 MiB plus one byte is refused; exactly 64 MiB
            // passes.
            if (fileLength is <= 0 or > MaxFileBytes)
            {
                return FailLoad("file size is outside the safe local bound");
            }

            byte[] fileBuffer = new byte[fileLength]; // Bounded to 64 MiB.
            // The same bytes that are hashed are the ones deserialized, so what gets queried is
            // exactly the checked content.
            bytes.ReadExactly(fileBuffer);
            // FixedTimeEquals returns false for differing lengths as well as for differing bytes.
            if (!CryptographicOperations.FixedTimeEquals(SHA256.HashData(fileBuffer), source.Hash))
            {
                return FailLoad("source hash mismatch");
            }

            SqliteConnection? index = OpenQueryOnlyIndex(fileBuffer);
            if (index is null)
            {
                return FailLoad("SQLite copy failed");
            }

            Execute(index, ReadOnlySql);
            // ReadString yields null when configuration has no row or booknames is not text, and
            // that null goes on to ParseBookNames.
            Result<IReadOnlyList<string>> names = BibleText.ParseBookNames(ReadString(index, BookNamesSql));
            if (names.IsFailure)
            {
                return FailLoad("bible_key names missing");
            }

            Loaded? built = BuildVerseIndex(index, names.Value);
            if (built is null)
            {
                return FailLoad("word table integrity check failed");
            }

            int verseCount = built.Books.Sum(static book => book.ChapterCount);
            long elapsedMilliseconds = (long)Stopwatch.GetElapsedTime(startedTicks).TotalMilliseconds;
            BibleLogMessages.LogBibleOpened(logger, code, built.Books.Count, verseCount, elapsedMilliseconds);
            return Result<Loaded>.Success(built);
        }
        catch (Exception exception) when (exception is SqliteException or IOException or UnauthorizedAccessException)
        {
            BibleLogMessages.LogBibleReadFailed(logger, code, exception);
            ReleaseResources();
            return Result<Loaded>.Failure(BibleErrors.Unavailable);
        }
    }

    /// <summary>
    /// Walks the rows once, keeping the current book, chapter, verse count and first wordId, and
    /// adds a VerseRange whenever a chapter ends. A null return marks any broken rule and fails the
    /// load.
    /// </summary>
    private static Loaded BuildVerseIndex(SqliteConnection index, IReadOnlyList<string> names)
    {
        using SqliteCommand indexCommand = index.CreateCommand();
        indexCommand.CommandText = VerseScanSql;
        using SqliteDataReader reader = indexCommand.ExecuteReader();

        List<VerseRange>[] chapterLists = new List<VerseRange>[BibleText.BookCount];
        int rowCount = 0;
        long currentBook = 0;
        long currentChapter = 0;
        long currentVerseCount = 0;
        long currentFirstWordId = 0;
        long previousWordId = long.MinValue;

        while (reader.Read())
        {
            if (++rowCount > MaxVerseRows || reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(2) || reader.IsDBNull(3))
            {
                return null!;
            }

            long wordId = reader.GetInt64(0);
            long bookNumber = reader.GetInt64(1);
            long chapterNumber = reader.GetInt64(2);
            long verseNumber = reader.GetInt64(3);
            // Same book and chapter: the verse must be the next one and its wordId must follow
            // directly, so a chapter fills one contiguous wordId span of at most 200 verses.
            if (currentBook > 0 && bookNumber == currentBook && chapterNumber == currentChapter)
            {
                if (verseNumber != currentVerseCount + 1 || wordId != previousWordId + 1 || verseNumber > 200)
                {
                    return null!;
                }
                currentVerseCount = verseNumber;
            }
            else
            {
                // A new chapter is accepted only as the next chapter of the same book or chapter 1
                // of the next book, starting at verse 1; because currentBook starts at 0, the
                // first row passes as book 1, chapter 1.
                bool nextChapter = bookNumber == currentBook && chapterNumber == currentChapter + 1;
                bool nextBook = bookNumber == currentBook + 1 && chapterNumber == 1;
                if ((!nextChapter && !nextBook) || verseNumber != 1 ||
                    bookNumber > BibleText.BookCount || chapterNumber > 200)
                {
                    return null!;
                }

                // Example: rows (10,1,1,1), (11,1,1,2), (12,1,2,1) store VerseRange(10, 2) for
                // book 1 when row 12 opens chapter 2.
                if (currentBook > 0)
                {
                    chapterLists[currentBook - 1].Add(new VerseRange(currentFirstWordId, (int)currentVerseCount));
                }
                if (nextBook)
                {
                    // A book's list is created only when the scan enters that book.
                    chapterLists[bookNumber - 1] = [];
                }

                currentBook = bookNumber;
                currentChapter = chapterNumber;
                currentVerseCount = 1;
                currentFirstWordId = wordId;
            }

            previousWordId = wordId;
        }

        // The scan must end in the last book, which also rejects an empty table; the final chapter
        // has no later row to close it, so it is added here.
        if (currentBook != BibleText.BookCount)
        {
            return null!;
        }
        chapterLists[currentBook - 1].Add(new VerseRange(currentFirstWordId, (int)currentVerseCount));

        BibleBook[] books = new BibleBook[BibleText.BookCount];
        VerseRange[][] chapters = new VerseRange[BibleText.BookCount][];
        for (int bookIndex = 0; bookIndex < BibleText.BookCount; bookIndex++)
        {
            books[bookIndex] = new BibleBook(bookIndex + 1, names[bookIndex], chapterLists[bookIndex].Count);
            chapters[bookIndex] = chapterLists[bookIndex].ToArray();
        }
        return new Loaded(books, chapters);
    }

    private static string? ReadString(SqliteConnection connection, string commandText)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = commandText;
        // The as cast turns a missing row or a non-text value into null.
        return command.ExecuteScalar() as string;
    }

    // If deserialization itself fails, this helper frees the buffer
    // and disposes the just-opened connection so no unmanaged memory leaks.
    private SqliteConnection? OpenQueryOnlyIndex(byte[] fileBuffer)
    {
        nint buffer = Marshal.AllocHGlobal(fileBuffer.Length);
        SqliteConnection? connection = null;
        try
        {
            Marshal.Copy(fileBuffer, 0, buffer, fileBuffer.Length);
            connection = new SqliteConnection(InMemoryConnectionString);
            connection.Open();

            // The flag only marks the image read-only; without the free-on-close flag SQLite never
            // frees the buffer, so this class owns it.
            const int sqliteDeserializeReadOnly = 4;
            // The database size and the buffer size are both the file length, so the image has no
            // room to grow.
            int result = SQLitePCL.raw.sqlite3_deserialize(
                connection.Handle,
                "main",
                buffer,
                fileBuffer.Length,
                fileBuffer.Length,
                sqliteDeserializeReadOnly);
            if (result != 0)
            {
                return CancelIndex(connection, buffer);
            }

            // Once stored here, the connection and buffer are freed only by ReleaseResources.
            lock (disposalGate)
            {
                if (isDisposed)
                {
                    // A concurrent Dispose won the race.
                    return CancelIndex(connection, buffer);
                }

                database = connection;
                nativeBuffer = buffer;
            }

            return connection;
        }
        catch
        {
            _ = CancelIndex(connection, buffer);
            throw;
        }
    }

    // Disposes and closes the connection before the buffer is freed.
    private static SqliteConnection? CancelIndex(SqliteConnection? connection, nint buffer)
    {
        connection?.Dispose();
        Marshal.FreeHGlobal(buffer);
        return null;
    }

    /// <summary>
    /// Releases everything opened so far, whereas FailRead only logs, so one bad chapter leaves the
    /// library usable.
    /// </summary>
    private Result<Loaded> FailLoad(string reason)
    {
        BibleLogMessages.LogBibleRefused(logger, source.Translation.Code, reason);
        ReleaseResources();
        return Result<Loaded>.Failure(BibleErrors.Unavailable);
    }

    private Result<BibleChapter> FailRead(string reason)
    {
        BibleLogMessages.LogBibleRefused(logger, source.Translation.Code, reason);
        return Result<BibleChapter>.Failure(BibleErrors.Unavailable);
    }

    /// <summary>
    /// Disposes the connection before freeing the buffer it reads from; nulling and zeroing the
    /// fields make a repeat call do nothing.
    /// </summary>
    private void ReleaseResources()
    {
        lock (disposalGate)
        {
            fileBytes?.Dispose();
            fileBytes = null;
            database?.Dispose();
            database = null;
            if (nativeBuffer != nint.Zero)
            {
                Marshal.FreeHGlobal(nativeBuffer);
                nativeBuffer = nint.Zero;
            }
        }
    }

    private static void Execute(SqliteConnection connection, string commandText)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = commandText;
        _ = command.ExecuteNonQuery();
    }

    /// <summary>
    /// Task.Run moves the synchronous file and SQLite work off the caller's thread.
    /// </summary>
    private Task<Result<Loaded>> LoadAsync() => Task.Run(LoadIndex);

    /// <summary>
    /// Chapters[b][c] holds the VerseRange of book b + 1, chapter c + 1.
    /// </summary>
    private sealed record Loaded(IReadOnlyList<BibleBook> Books, VerseRange[][] Chapters);

    /// <summary>
    /// First is the wordId of verse 1, and the chapter spans First through First + Count − 1.
    /// </summary>
    private readonly record struct VerseRange(long First, int Count);
}
