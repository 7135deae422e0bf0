/*
 * Keeps media categories and their assets in SQLite behind IMediaLibrary, and returns every
 * outcome as a Result instead of throwing. Each public method opens its own connection from
 * MiletecDatabase and runs parameterized SQL from the constants below. A SqliteException becomes a
 * StoreFailed or ReadFailed error, or NameTaken for a constraint code during create and rename,
 * and most of these are logged first. Inserts check limits and existence inside the same
 * statement, and the two deletes return the stored file names to the caller. The class holds no
 * cached data: its only state is the injected database, clock and logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using global::Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Storage.Sqlite;

public sealed class SqliteMediaLibrary : IMediaLibrary
{
    /// <summary>
    /// The correlated subquery counts assets per category at read time, so item_count always
    /// matches the table. Ordering by id after the case-insensitive name gives equal names a stable
    /// order.
    /// </summary>
    private const string SelectCategoriesSql =
        """
        SELECT c.id,
               c.name,
               (SELECT COUNT(*) FROM media_assets a WHERE a.category_id = c.id) AS item_count
        FROM media_categories c
        ORDER BY c.name COLLATE NOCASE, c.id
        LIMIT @limit;
        """;

    private const string InsertCategorySql =
        """
        INSERT INTO media_categories (name, created_utc)
        SELECT @name, @timestamp
        WHERE (SELECT COUNT(*) FROM media_categories) < @maxCategories;
        """;

    /// <summary>
    /// last_insert_rowid is scoped to the connection, so it must run on the connection that did the
    /// insert, right after it.
    /// </summary>
    private const string LastInsertRowIdSql = "SELECT last_insert_rowid();";

    private const string RenameCategorySql = "UPDATE media_categories SET name = @name WHERE id = @id;";

    private const string DeleteCategoryFilesSql = "SELECT file_name FROM media_assets WHERE category_id = @id;";

    private const string DeleteCategorySql = "DELETE FROM media_categories WHERE id = @id;";

    /// <summary>
    /// The inner join leaves out any asset whose category row is absent. The column order here must
    /// match the ordinals read in ReadAssetsAsync.
    /// </summary>
    private const string SelectAssetsSql =
        """
        SELECT a.id, a.category_id, c.name, a.name, a.kind, a.file_name, a.size_bytes, a.added_utc
        FROM media_assets a
        JOIN media_categories c ON c.id = a.category_id
        WHERE a.category_id = @categoryId
        ORDER BY a.name COLLATE NOCASE, a.id
        LIMIT @limit;
        """;

    private const string InsertAssetSql =
        """
        INSERT INTO media_assets (category_id, name, kind, file_name, size_bytes, added_utc)
        SELECT @categoryId, @name, @kind, @fileName, @sizeBytes, @timestamp
        WHERE EXISTS (SELECT 1 FROM media_categories WHERE id = @categoryId)
          AND (SELECT COUNT(*) FROM media_assets WHERE category_id = @categoryId) < @maxItems;
        """;

    private const string SelectSingleAssetSql =
        """
        SELECT a.id, a.category_id, c.name, a.name, a.kind, a.file_name, a.size_bytes, a.added_utc
        FROM media_assets a
        JOIN media_categories c ON c.id = a.category_id
        WHERE a.id = @id;
        """;

    private const string DeleteAssetFileSql = "SELECT file_name FROM media_assets WHERE id = @id;";

    private const string DeleteAssetSql = "DELETE FROM media_assets WHERE id = @id;";

    private const string SelectSearchSql =
        """
        SELECT a.id, a.category_id, c.name, a.name, a.kind, a.file_name, a.size_bytes, a.added_utc
        FROM media_assets a
        JOIN media_categories c ON c.id = a.category_id
        WHERE a.name LIKE @pattern ESCAPE '\' OR c.name LIKE @pattern ESCAPE '\'
        ORDER BY a.name COLLATE NOCASE, a.id
        LIMIT @limit;
        """;

    private const string SelectAssetColumns =
        """
        SELECT a.id, a.category_id, c.name, a.name, a.kind, a.file_name, a.size_bytes, a.added_utc
        FROM media_assets a
        JOIN media_categories c ON c.id = a.category_id
        """;

    /// <summary>
    /// Compared with SqliteException.SqliteErrorCode. In CreateCategoryAsync and
    /// RenameCategoryAsync, a match is reported to the user as NameTaken rather than as a store
    /// failure.
    /// </summary>
    private const int SqliteConstraintCode = 19;

    /// <summary>
    /// Shared error instances. Write paths return StoreFailed and list or search paths return
    /// ReadFailed.
    /// </summary>
    private static readonly Error StoreFailed = new(MediaLibraryRules.StoreFailedCode, MediaLibraryRules.StoreFailedDefault);
    private static readonly Error ReadFailed = new(MediaLibraryRules.ReadFailedCode, MediaLibraryRules.ReadFailedDefault);

    private readonly MiletecDatabase database;
    private readonly IClock clock;
    private readonly ILogger<SqliteMediaLibrary> logger;

    public SqliteMediaLibrary(MiletecDatabase database, IClock clock, ILogger<SqliteMediaLibrary> logger)
    {
        this.database = database ?? throw new ArgumentNullException(nameof(database));
        this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<Result<IReadOnlyList<MediaCategory>>> ListCategoriesAsync(CancellationToken cancellationToken)
    {
        try
        {
            List<MediaCategory> categories = [];
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = SelectCategoriesSql;
            // At most 200 categories come back, in name order. Any beyond that are not returned.
            command.Parameters.Add("@limit", SqliteType.Integer).Value = 200;
            await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // Column 2 is a SQLite COUNT, which is a 64-bit integer. It is converted through
                // the clamping helper instead of being read with GetInt32.
                categories.Add(new MediaCategory(reader.GetInt64(0), reader.GetString(1), SqliteReaderExtensions.GetClampedInt32(reader, 2)));
            }

            return Result<IReadOnlyList<MediaCategory>>.Success(categories);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<IReadOnlyList<MediaCategory>>.Failure(ReadFailed);
        }
    }

    public async Task<Result<long>> CreateCategoryAsync(string name, CancellationToken cancellationToken)
    {
        // Name validation happens before any connection is opened, so an invalid name never
        // touches the database.
        Result<string> cleaned = MediaLibraryRules.CleanName(name);
        if (cleaned.IsFailure)
        {
            return Result<long>.Failure(cleaned.Error!);
        }

        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = InsertCategorySql;
            command.Parameters.Add("@name", SqliteType.Text).Value = cleaned.Value!;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = NowText();
            command.Parameters.Add("@maxCategories", SqliteType.Integer).Value = MediaLibraryRules.MaxCategories;
            // A result of 0 can only come from the WHERE clause in InsertCategorySql, which means
            // the category limit was reached.
            int inserted = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            if (inserted == 0)
            {
                return Result<long>.Failure(MediaLibraryRules.CategoryLimitReached);
            }

            await using SqliteCommand idCommand = connection.CreateCommand();
            idCommand.CommandText = LastInsertRowIdSql;
            // The scalar comes back as an object and is converted with invariant culture into the
            // new row's id.
            long id = Convert.ToInt64(await idCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
            MediaLibraryLog.LogCategoryCreated(logger, id);
            return Result<long>.Success(id);
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SqliteConstraintCode)
        {
            return Result<long>.Failure(MediaLibraryRules.NameTaken);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<long>.Failure(StoreFailed);
        }
    }

    public async Task<Result> RenameCategoryAsync(long id, string name, CancellationToken cancellationToken)
    {
        Result<string> cleaned = MediaLibraryRules.CleanName(name);
        if (cleaned.IsFailure)
        {
            return Result.Failure(cleaned.Error!);
        }

        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = RenameCategorySql;
            command.Parameters.Add("@name", SqliteType.Text).Value = cleaned.Value!;
            command.Parameters.Add("@id", SqliteType.Integer).Value = id;
            int updated = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            // No matching id gives 0 updated rows and CategoryMissing. A constraint violation is
            // caught below as NameTaken.
            return updated == 0 ? Result.Failure(MediaLibraryRules.CategoryMissing) : Result.Success();
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SqliteConstraintCode)
        {
            return Result.Failure(MediaLibraryRules.NameTaken);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result.Failure(StoreFailed);
        }
    }

    public async Task<Result<IReadOnlyList<string>>> DeleteCategoryAsync(long id, CancellationToken cancellationToken)
    {
        try
        {
            List<string> paths = [];
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            // The file-name read and the delete share this transaction, so the returned list
            // matches the rows seen just before the delete. If the method returns without
            // committing, the transaction is rolled back when it is disposed.
            await using SqliteTransaction transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            // The reader is disposed when this block ends. That closes it before the delete
            // command runs on the same connection.
            await using (SqliteCommand filesCommand = connection.CreateCommand())
            {
                filesCommand.Transaction = transaction;
                filesCommand.CommandText = DeleteCategoryFilesSql;
                filesCommand.Parameters.Add("@id", SqliteType.Integer).Value = id;
                await using SqliteDataReader reader = await filesCommand.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    paths.Add(reader.GetString(0));
                }
            }

            await using (SqliteCommand deleteCommand = connection.CreateCommand())
            {
                deleteCommand.Transaction = transaction;
                deleteCommand.CommandText = DeleteCategorySql;
                deleteCommand.Parameters.Add("@id", SqliteType.Integer).Value = id;
                int deleted = await deleteCommand.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                // A missing category returns CategoryMissing before the commit, so nothing is
                // changed.
                if (deleted == 0)
                {
                    return Result<IReadOnlyList<string>>.Failure(MediaLibraryRules.CategoryMissing);
                }

                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            MediaLibraryLog.LogCategoryDeleted(logger, id, paths.Count);
            // The list holds the file_name values of the assets that were in the category. It is
            // empty for a category that had no assets.
            return Result<IReadOnlyList<string>>.Success(paths);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<IReadOnlyList<string>>.Failure(StoreFailed);
        }
    }

    public async Task<Result<IReadOnlyList<MediaAsset>>> ListAssetsAsync(long categoryId, CancellationToken cancellationToken)
    {
        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = SelectAssetsSql;
            command.Parameters.Add("@categoryId", SqliteType.Integer).Value = categoryId;
            // The listing is capped at 5000 assets per call.
            command.Parameters.Add("@limit", SqliteType.Integer).Value = 5000;
            IReadOnlyList<MediaAsset> assets = await ReadAssetsAsync(command, cancellationToken).ConfigureAwait(false);
            return Result<IReadOnlyList<MediaAsset>>.Success(assets);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<IReadOnlyList<MediaAsset>>.Failure(ReadFailed);
        }
    }

    public async Task<Result<MediaAsset>> AddAssetAsync(long categoryId, StoredLibraryFile file, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(file);
        // The file is rejected before any database work if it is empty, larger than the limit for
        // its kind, has a blank name, or has a name containing a backslash, slash or colon. For
        // example, a FileName of "a/b.png" fails here with ImportFailed.
        if (file.SizeBytes <= 0
            || file.SizeBytes > MediaLibraryRules.MaxBytesFor(file.Kind)
            || string.IsNullOrWhiteSpace(file.FileName)
            || file.FileName.AsSpan().IndexOfAny('\\', '/', ':') >= 0)
        {
            return Result<MediaAsset>.Failure(MediaLibraryRules.ImportFailed);
        }

        string label = MediaLibraryRules.CleanFileLabel(file.Label);
        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = InsertAssetSql;
            command.Parameters.Add("@categoryId", SqliteType.Integer).Value = categoryId;
            command.Parameters.Add("@name", SqliteType.Text).Value = label;
            // The kind is stored as its ToString text. ReadAssetsAsync must be able to read that
            // text back through StoredName.TryRead, or the row will be skipped when listed.
            command.Parameters.Add("@kind", SqliteType.Text).Value = file.Kind.ToString();
            command.Parameters.Add("@fileName", SqliteType.Text).Value = file.FileName;
            command.Parameters.Add("@sizeBytes", SqliteType.Integer).Value = file.SizeBytes;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = NowText();
            command.Parameters.Add("@maxItems", SqliteType.Integer).Value = MediaLibraryRules.MaxItemsPerCategory;
            int inserted = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            // Zero inserted rows is ambiguous. CategoryExistsAsync decides the reason: if the
            // category exists, it must be full (ItemLimitReached); otherwise it is
            // CategoryMissing.
            if (inserted == 0)
            {
                Error failure = await CategoryExistsAsync(connection, categoryId, cancellationToken).ConfigureAwait(false)
                    ? MediaLibraryRules.ItemLimitReached
                    : MediaLibraryRules.CategoryMissing;
                return Result<MediaAsset>.Failure(failure);
            }

            await using SqliteCommand idCommand = connection.CreateCommand();
            idCommand.CommandText = LastInsertRowIdSql;
            long id = Convert.ToInt64(await idCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);

            // The new row is read back through the join so the returned asset carries the category
            // name and the parsed timestamp, exactly as listings show it.
            await using SqliteCommand readCommand = connection.CreateCommand();
            readCommand.CommandText = SelectSingleAssetSql;
            readCommand.Parameters.Add("@id", SqliteType.Integer).Value = id;
            IReadOnlyList<MediaAsset> created = await ReadAssetsAsync(readCommand, cancellationToken).ConfigureAwait(false);
            // Anything other than one row, for example when ReadAssetsAsync skipped the row
            // because of its kind, is reported as StoreFailed even though the insert already
            // succeeded.
            return created.Count == 1
                ? Result<MediaAsset>.Success(created[0])
                : Result<MediaAsset>.Failure(StoreFailed);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<MediaAsset>.Failure(StoreFailed);
        }
    }

    public async Task<Result<string>> DeleteAssetAsync(long id, CancellationToken cancellationToken)
    {
        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            // Reading the file name and deleting the row happen in one transaction. The name
            // returned is therefore the one that belonged to the deleted row.
            await using SqliteTransaction transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            string? fileName;
            await using (SqliteCommand readCommand = connection.CreateCommand())
            {
                readCommand.Transaction = transaction;
                readCommand.CommandText = DeleteAssetFileSql;
                readCommand.Parameters.Add("@id", SqliteType.Integer).Value = id;
                // ExecuteScalar gives null when no row matches, and the "as string" cast also
                // gives null for a non-string value. Both cases are treated as a missing item
                // below.
                fileName = await readCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string;
            }

            if (fileName == null)
            {
                // Returning here leaves the transaction uncommitted, so disposing it rolls it
                // back.
                return Result<string>.Failure(MediaLibraryRules.ItemMissing);
            }

            await using (SqliteCommand deleteCommand = connection.CreateCommand())
            {
                deleteCommand.Transaction = transaction;
                deleteCommand.CommandText = DeleteAssetSql;
                deleteCommand.Parameters.Add("@id", SqliteType.Integer).Value = id;
                await deleteCommand.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            // The stored file name is handed back to the caller. This method itself does nothing
            // with the file it names.
            return Result<string>.Success(fileName);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<string>.Failure(StoreFailed);
        }
    }

    public async Task<Result<IReadOnlyList<MediaAsset>>> SearchAsync(string query, CancellationToken cancellationToken)
    {
        // A null term from Normalize short-circuits to an empty successful result without opening
        // a connection.
        string? term = MediaSearch.Normalize(query);
        if (term == null)
        {
            return Result<IReadOnlyList<MediaAsset>>.Success(Array.Empty<MediaAsset>());
        }

        try
        {
            await using SqliteConnection connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = SelectSearchSql;
            command.Parameters.Add("@pattern", SqliteType.Text).Value = MediaSearch.LikePattern(term);
            // Search results are capped at 200 rows, ordered by asset name and then id.
            command.Parameters.Add("@limit", SqliteType.Integer).Value = 200;
            IReadOnlyList<MediaAsset> assets = await ReadAssetsAsync(command, cancellationToken).ConfigureAwait(false);
            return Result<IReadOnlyList<MediaAsset>>.Success(assets);
        }
        catch (SqliteException exception)
        {
            MediaLibraryLog.LogChangeSaveFailed(logger, exception);
            return Result<IReadOnlyList<MediaAsset>>.Failure(ReadFailed);
        }
    }

    /// <summary>
    /// Reads the shared column layout: id, category id, category name, asset name, kind, file name,
    /// size, added time. Every command passed in must select exactly these columns in this order,
    /// as the three asset SELECTs do.
    /// </summary>
    private async Task<IReadOnlyList<MediaAsset>> ReadAssetsAsync(SqliteCommand command, CancellationToken cancellationToken)
    {
        List<MediaAsset> assets = [];
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            if (!StoredName.TryRead(reader.GetString(4), out MediaKind kind))
            {
                // A label this build cannot read is omitted, not shown: never a raw value in a user-facing list.
                MediaLibraryLog.LogUnknownKindSkipped(logger);
                continue;
            }

            // The timestamp text written by NowText is parsed back with RoundtripKind. Text that
            // cannot be parsed falls back to UnixEpoch instead of failing the whole list.
            DateTimeOffset added = DateTimeOffset.TryParse(reader.GetString(7), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset parsed)
                ? parsed
                : DateTimeOffset.UnixEpoch;
            assets.Add(new MediaAsset(reader.GetInt64(0), reader.GetInt64(1), reader.GetString(2), reader.GetString(3), kind, reader.GetString(5), reader.GetInt64(6), added));
        }

        return assets;
    }

    /// <summary>
    /// Runs on the caller's connection. It returns true only when exactly one category row has this
    /// id.
    /// </summary>
    private static async Task<bool> CategoryExistsAsync(SqliteConnection connection, long categoryId, CancellationToken cancellationToken)
    {
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT COUNT(*) FROM media_categories WHERE id = @id;
            """;
        command.Parameters.Add("@id", SqliteType.Integer).Value = categoryId;
        object? count = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(count, CultureInfo.InvariantCulture) == 1;
    }

    /// <summary>
    /// UTC time is formatted with the shared stored format and invariant culture, so
    /// ReadAssetsAsync can parse it back the same way regardless of the machine's locale.
    /// </summary>
    private string NowText() => clock.UtcNow.ToString(MediaLibraryRules.StoredTimeFormat, CultureInfo.InvariantCulture);
}
