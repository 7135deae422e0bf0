/*
 * Reads and writes string settings as key/value rows in the SQLite table settings. ListAsync loads
 * up to 1,000 rows into a dictionary. SetAsync validates its input first, then deletes the key
 * when the value is null or empty, and otherwise upserts it with the current UTC time. Each call
 * opens and disposes its own connection, and only write failures from SQLite become a Result
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>
/// SQLite-handskrivet implementation af <see cref="ISettingsRepository"/> baseret
/// på K/V-tabellen <c>settings</c>. Skrivninger returnerer
/// <see cref="Result"/>; databasefejl under skrivning logges og returneres
/// som fejl.
///
/// <para>
/// Værdi-validering: key 1..100 tegn, value 0..4.000 tegn. En tom værdi
/// sletter nøglen.
/// </para>
/// </summary>
public sealed class SqliteSettingsRepository : ISettingsRepository
{
    /// <summary>
    /// There is no ORDER BY, so when more than 1,000 rows exist the query does not fix which ones
    /// come back.
    /// </summary>
    private const string ListSql = "SELECT key, value FROM settings LIMIT 1000;";
    private const string UpsertSql = """
        INSERT INTO settings (key, value, updated_utc)
        VALUES (@key, @value, @timestamp)
        ON CONFLICT (key) DO UPDATE SET value = @value, updated_utc = @timestamp;
        """;
    private const string DeleteSql = "DELETE FROM settings WHERE key = @key;";

    private static readonly Error InvalidKeyError = new(
        "settings.key_invalid",
        "Settings-nøglen skal være 1-100 tegn (trimmet, case-sensitiv).");
    private static readonly Error InvalidValueError = new(
        "settings.value_invalid",
        "Settings-værdien må højst være 4.000 tegn.");
    private static readonly Error StorageError = new(
        "settings.storage",
        "Indstillingen kunne ikke gemmes.");

    private readonly MiletecDatabase _database;
    private readonly IClock _clock;
    private readonly ILogger<SqliteSettingsRepository> _logger;

    public SqliteSettingsRepository(
        MiletecDatabase database,
        IClock clock,
        ILogger<SqliteSettingsRepository> logger)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string>> ListAsync(CancellationToken cancellationToken)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = ListSql;

        // Ordinal comparison keeps keys case-sensitive, so "Theme" and "theme" are separate
        // entries.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // The indexer assignment overwrites a repeated key instead of throwing.
            result[reader.GetString(0)] = reader.GetString(1);
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<Result> SetAsync(string key, string? value, CancellationToken cancellationToken)
    {
        // The key is checked untrimmed: " a" is accepted and stored as is, while "   " is
        // rejected. Length counts UTF-16 chars, so 100 passes and 101 fails.
        if (string.IsNullOrWhiteSpace(key) || key.Length > 100)
        {
            return Result.Failure(InvalidKeyError);
        }

        // A null value passes this check. A value of 4,000 chars passes and 4,001 fails.
        if (value is not null && value.Length > 4000)
        {
            return Result.Failure(InvalidValueError);
        }

        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();

            // Null and "" both delete, but " " is stored. Deleting a key that does not exist still
            // returns success, because the affected-row count is not checked.
            if (string.IsNullOrEmpty(value))
            {
                command.CommandText = DeleteSql;
                command.Parameters.Add("@key", SqliteType.Text).Value = key;
            }
            else
            {
                command.CommandText = UpsertSql;
                command.Parameters.Add("@key", SqliteType.Text).Value = key;
                command.Parameters.Add("@value", SqliteType.Text).Value = value;
                // The "O" round-trip format with the invariant culture writes an ISO 8601 text
                // timestamp that does not depend on the thread culture.
                command.Parameters.Add("@timestamp", SqliteType.Text).Value =
                    _clock.UtcNow.ToString("O", CultureInfo.InvariantCulture);
            }

            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return Result.Success();
        }
        catch (SqliteException exception)
        {
            // Only SqliteException is caught here, so cancellation and other exceptions reach the
            // caller.
            LogMessages.LogGlobalSettingSaveFailed(_logger, exception);
            return Result.Failure(StorageError);
        }
    }
}
