/*
 * Keeps a library of background categories and the items filed under them in SQLite. Each public
 * method opens its own connection from MiletecDatabase and runs parameterized SQL. The create,
 * rename and delete methods check their input with BackgroundValidation before opening a
 * connection, and they turn SQLite errors into Result failures. The list and find methods let
 * exceptions reach the caller. A successful insert reads last_insert_rowid on the same connection
 * to return the new id, and each delete returns the stored file names it removed. ListItemsAsync
 * and FindItemAsync both map rows through ReadItem.
 */
using Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Primitives;
using System.Globalization;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>
/// The background library's SQLite adapter — <c>background_categories</c> and
/// <c>background_items</c>.
/// </summary>
/// <remarks>
/// Category and item creation carry their own limits in a conditional <c>INSERT … SELECT … WHERE</c>, so
/// the count check and the insert are one statement and cannot tear.
/// </remarks>
public sealed class SqliteBackgroundRepository : IBackgroundRepository
{
    private const string InsertCategorySql =
        "INSERT INTO background_categories (name, position, created_utc)\nSELECT @name,\n       COALESCE((SELECT MAX(position) FROM background_categories), 0) + 1,\n       @timestamp\nWHERE (SELECT COUNT(*) FROM background_categories) < @maxCategories;";

    /// <summary>
    /// last_insert_rowid is tracked per SQLite connection, so this query must run on the same
    /// connection as the INSERT it follows.
    /// </summary>
    private const string LastInsertRowIdSql = "SELECT last_insert_rowid();";

    private const string RenameCategorySql = "UPDATE background_categories SET name = @name WHERE id = @id;";

    private const string SelectCategoryFileNamesSql = "SELECT file_name FROM background_items WHERE category_id = @id;";

    private const string DeleteCategorySql = "DELETE FROM background_categories WHERE id = @id;";

    /// <summary>
    /// item_count comes from a correlated subquery per category. Ordering by id after position
    /// gives a stable order when two categories share a position.
    /// </summary>
    private const string ListCategoriesSql =
        "SELECT c.id,\n       c.name,\n       (SELECT COUNT(*) FROM background_items i WHERE i.category_id = c.id) AS item_count,\n       c.position\nFROM background_categories c\nORDER BY c.position, c.id\nLIMIT @limit;";

    private const string InsertItemSql =
        "INSERT INTO background_items (category_id, name, kind, file_name, size_bytes, added_utc)\nSELECT @categoryId, @name, @kind, @fileName, @sizeBytes, @timestamp\nWHERE EXISTS (SELECT 1 FROM background_categories WHERE id = @categoryId)\n  AND (SELECT COUNT(*) FROM background_items WHERE category_id = @categoryId) < @maxItems;";

    private const string SelectItemFileNameSql = "SELECT file_name FROM background_items WHERE id = @id;";

    private const string DeleteItemSql = "DELETE FROM background_items WHERE id = @id;";

    private const string ListItemsSql =
        "SELECT id, category_id, name, kind, file_name, size_bytes\nFROM background_items\nWHERE category_id = @categoryId\nORDER BY id\nLIMIT @limit;";

    /// <summary>
    /// The column order matches ListItemsSql, because ReadItem reads both result sets by ordinal.
    /// </summary>
    private const string FindItemSql =
        "SELECT id, category_id, name, kind, file_name, size_bytes\nFROM background_items\nWHERE id = @id;";

    /// <summary>
    /// A single static error instance is shared by every failure path that reports a SQLite error
    /// other than a constraint violation.
    /// </summary>
    private static readonly Error StoreUnavailable =
        new Error(StringTable.GetString135(), StringTable.GetString136());

    private readonly MiletecDatabase _database;
    private readonly IClock _clock;
    private readonly ILogger<SqliteBackgroundRepository> _logger;

    /// <summary>Creates the repository. All three collaborators are required.</summary>
    public SqliteBackgroundRepository(MiletecDatabase database, IClock clock, ILogger<SqliteBackgroundRepository> logger)
    {
        // Passing null for any collaborator throws at construction, so the methods never
        // null-check these fields.
        _database = database ?? throw new ArgumentNullException(nameof(database));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<Result<long>> CreateCategoryAsync(string name, CancellationToken cancellationToken)
    {
        // An invalid name returns its validation error before any connection is opened.
        Result<string> cleanName = BackgroundValidation.CleanName(name);

        if (cleanName.IsFailure)
        {
            return Result<long>.Failure(cleanName.Error!);
        }

        try
        {
            await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

            // One statement: the count check rides in the INSERT's WHERE, so the cap holds against
            // two concurrent creates. Position is max+1 — categories have no gaps to fill.
            await using SqliteCommand insert = connection.CreateCommand();
            insert.CommandText = InsertCategorySql;
            insert.Parameters.Add(StringTable.gf(), SqliteType.Text).Value = cleanName.Value;
            insert.Parameters.Add(StringTable.gh(), SqliteType.Text).Value = Stamp();
            // This value sets the category cap: once 100 categories exist, the next create affects
            // zero rows.
            insert.Parameters.Add(StringTable.gj(), SqliteType.Integer).Value = 100;

            // Zero affected rows can only come from the failed count condition, because the INSERT
            // … SELECT has no other filter.
            if (await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
            {
                return Result<long>.Failure(BackgroundValidation.CategoryLimitReached);
            }

            await using SqliteCommand identity = connection.CreateCommand();
            identity.CommandText = LastInsertRowIdSql;

            object? value = await identity.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // last_insert_rowid returns an integer, which is converted to long without culture
            // effects.
            long categoryId = Convert.ToInt64(value, CultureInfo.InvariantCulture);

            BackgroundLogMessages.LogCategoryCreated(_logger, categoryId);

            return Result<long>.Success(categoryId);
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
        {
            return Result<long>.Failure(BackgroundValidation.NameTaken);
        }
        catch (SqliteException exception)
        {
            BackgroundLogMessages.LogChangeSaveFailed(_logger, exception);

            return Result<long>.Failure(StoreUnavailable);
        }
    }

    /// <inheritdoc />
    public async Task<Result> RenameCategoryAsync(long categoryId, string name, CancellationToken cancellationToken)
    {
        Result<string> cleanName = BackgroundValidation.CleanName(name);

        if (cleanName.IsFailure)
        {
            return Result.Failure(cleanName.Error!);
        }

        try
        {
            await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = RenameCategorySql;
            command.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = categoryId;
            command.Parameters.Add(StringTable.gf(), SqliteType.Text).Value = cleanName.Value;

            int rows = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // The UPDATE filters on id alone, so zero rows means no category has that id.
            return rows == 0 ? Result.Failure(BackgroundValidation.CategoryMissing) : Result.Success();
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
        {
            return Result.Failure(BackgroundValidation.NameTaken);
        }
        catch (SqliteException exception)
        {
            BackgroundLogMessages.LogChangeSaveFailed(_logger, exception);

            return Result.Failure(StoreUnavailable);
        }
    }

    /// <inheritdoc />
    public async Task<Result<IReadOnlyList<string>>> DeleteCategoryAsync(long categoryId, CancellationToken cancellationToken)
    {
        try
        {
            await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

            // The file names are collected before the delete so the caller gets the stored names
            // of the category's items. A category with no items yields an empty list.
            List<string> fileNames = new List<string>();

            // The block scope disposes the reader and its command before the DELETE runs on the
            // same connection.
            await using (SqliteCommand read = connection.CreateCommand())
            {
                read.CommandText = SelectCategoryFileNamesSql;
                read.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = categoryId;

                await using SqliteDataReader reader = await read.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    fileNames.Add(reader.GetString(0));
                }
            }

            // The read and the delete are separate statements with no transaction around them.
            await using SqliteCommand command = connection.CreateCommand();
            command.CommandText = DeleteCategorySql;
            command.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = categoryId;

            int rows = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // For a missing id the SELECT has already returned no names, and the result is
            // CategoryMissing rather than an empty success.
            if (rows == 0)
            {
                return Result<IReadOnlyList<string>>.Failure(BackgroundValidation.CategoryMissing);
            }

            BackgroundLogMessages.LogCategoryDeleted(_logger, categoryId, fileNames.Count);

            return Result<IReadOnlyList<string>>.Success(fileNames);
        }
        catch (SqliteException exception)
        {
            BackgroundLogMessages.LogChangeSaveFailed(_logger, exception);

            return Result<IReadOnlyList<string>>.Failure(StoreUnavailable);
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BackgroundCategory>> ListCategoriesAsync(CancellationToken cancellationToken)
    {
        List<BackgroundCategory> categories = new List<BackgroundCategory>();

        // Unlike the mutating methods, this one has no try/catch, so SQLite errors reach the
        // caller as exceptions.
        await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = ListCategoriesSql;
        // The limit of 100 matches the category cap used in CreateCategoryAsync.
        command.Parameters.Add(StringTable.gn(), SqliteType.Integer).Value = 100;

        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            categories.Add(new BackgroundCategory(
                reader.GetInt64(0),
                reader.GetString(1),
                SqliteReaderExtensions.GetClampedInt32(reader, 2),
                (int)Math.Clamp(reader.GetInt64(3), int.MinValue, int.MaxValue)));
        }

        return categories;
    }

    /// <inheritdoc />
    public async Task<Result<long>> AddItemAsync(
        long categoryId,
        string name,
        BackgroundKind kind,
        string fileName,
        long sizeBytes,
        CancellationToken cancellationToken)
    {
        // A null, empty or whitespace file name throws ArgumentException instead of returning a
        // Result.
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);

        // Zero and negative sizes also fail here, and they return the same FileTooLarge error as
        // sizes above MaxFileBytes.
        if (sizeBytes <= 0 || sizeBytes > BackgroundValidation.MaxFileBytes)
        {
            return Result<long>.Failure(BackgroundValidation.FileTooLarge);
        }

        // CleanFileLabel returns a plain string with no failure path, so the label never rejects
        // an item.
        string cleanName = BackgroundValidation.CleanFileLabel(name);

        try
        {
            await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using SqliteCommand insert = connection.CreateCommand();
            insert.CommandText = InsertItemSql;
            insert.Parameters.Add(StringTable.gF(), SqliteType.Integer).Value = categoryId;
            insert.Parameters.Add(StringTable.gf(), SqliteType.Text).Value = cleanName;
            // The kind is stored as its enum name, and ReadItem parses that text back through
            // StoredName.TryRead.
            insert.Parameters.Add(StringTable.gG(), SqliteType.Text).Value = kind.ToString();
            insert.Parameters.Add(StringTable.gg(), SqliteType.Text).Value = fileName;
            insert.Parameters.Add(StringTable.gH(), SqliteType.Integer).Value = sizeBytes;
            insert.Parameters.Add(StringTable.gh(), SqliteType.Text).Value = Stamp();
            // This value sets the per-category item cap used by InsertItemSql.
            insert.Parameters.Add(StringTable.gI(), SqliteType.Integer).Value = 2000;

            if (await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
            {
                // ItemLimitReached is returned both for a full category and for a category id that
                // does not exist.
                return Result<long>.Failure(BackgroundValidation.ItemLimitReached);
            }

            await using SqliteCommand identity = connection.CreateCommand();
            identity.CommandText = LastInsertRowIdSql;

            object? value = await identity.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            long itemId = Convert.ToInt64(value, CultureInfo.InvariantCulture);

            BackgroundLogMessages.LogBackgroundAddedToCategory(_logger, categoryId, itemId);

            return Result<long>.Success(itemId);
        }
        catch (SqliteException exception)
        {
            BackgroundLogMessages.LogChangeSaveFailed(_logger, exception);

            return Result<long>.Failure(StoreUnavailable);
        }
    }

    /// <inheritdoc />
    public async Task<Result<string>> DeleteItemAsync(long itemId, CancellationToken cancellationToken)
    {
        try
        {
            await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

            string? fileName;

            await using (SqliteCommand read = connection.CreateCommand())
            {
                read.CommandText = SelectItemFileNameSql;
                read.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = itemId;

                // ExecuteScalarAsync yields null when no row matches, and the 'as string' cast
                // also yields null for a database NULL. Both cases lead to ItemMissing below.
                fileName = await read.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string;
            }

            if (fileName is null)
            {
                return Result<string>.Failure(BackgroundValidation.ItemMissing);
            }

            await using (SqliteCommand delete = connection.CreateCommand())
            {
                delete.CommandText = DeleteItemSql;
                delete.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = itemId;

                // This second check covers an item removed by someone else between the read and
                // the delete.
                if (await delete.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
                {
                    return Result<string>.Failure(BackgroundValidation.ItemMissing);
                }
            }

            BackgroundLogMessages.LogBackgroundDeleted(_logger, itemId);

            // The stored file name is returned so the caller can act on the file the row referred
            // to.
            return Result<string>.Success(fileName);
        }
        catch (SqliteException exception)
        {
            BackgroundLogMessages.LogChangeSaveFailed(_logger, exception);

            return Result<string>.Failure(StoreUnavailable);
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BackgroundItem>> ListItemsAsync(long categoryId, CancellationToken cancellationToken)
    {
        List<BackgroundItem> items = new List<BackgroundItem>();

        await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = ListItemsSql;
        command.Parameters.Add(StringTable.gF(), SqliteType.Integer).Value = categoryId;
        // The limit of 2000 matches the item cap in AddItemAsync, so a full category lists
        // completely.
        command.Parameters.Add(StringTable.gn(), SqliteType.Integer).Value = 2000;

        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Rows whose kind text cannot be parsed are skipped, so the list can be shorter than
            // the number of matching rows.
            BackgroundItem? item = ReadItem(reader);

            if (item is not null)
            {
                items.Add(item);
            }
        }

        return items;
    }

    /// <inheritdoc />
    public async Task<BackgroundItem?> FindItemAsync(long itemId, CancellationToken cancellationToken)
    {
        await using SqliteConnection connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = FindItemSql;
        command.Parameters.Add(StringTable.gk(), SqliteType.Integer).Value = itemId;

        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

        // Null means either that no row has that id or that the row's kind could not be parsed.
        return await reader.ReadAsync(cancellationToken).ConfigureAwait(false) ? ReadItem(reader) : null;
    }

    /// <summary>
    /// The ordinals follow the SELECT lists of ListItemsSql and FindItemSql: 0 id, 1 category_id, 2
    /// name, 3 kind, 4 file_name, 5 size_bytes. The kind is checked first so a bad row returns null
    /// before the other columns are read.
    /// </summary>
    static BackgroundItem? ReadItem(SqliteDataReader reader)
    {
        if (!StoredName.TryRead(reader.GetString(3), out BackgroundKind kind))
        {
            return null;
        }

        return new BackgroundItem(
            reader.GetInt64(0),
            reader.GetInt64(1),
            reader.GetString(2),
            kind,
            reader.GetString(4),
            reader.GetInt64(5));
    }

    /// <summary>
    /// The clock's current UTC time, formatted with the invariant culture.
    /// </summary>
    string Stamp()
    {
        // The same stamp format is written to both created_utc and added_utc.
        return _clock.UtcNow.ToString(StringTable.GetString134(), CultureInfo.InvariantCulture);
    }
}
