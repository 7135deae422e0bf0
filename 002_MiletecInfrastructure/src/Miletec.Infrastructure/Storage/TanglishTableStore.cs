/*
 * Serves the Tanglish table from an in-memory cache, loading it from the settings repository on
 * first use and refreshing the cache after each successful save. GetAsync falls back to
 * LoadTableAsync, which returns the default for a missing or unreadable entry but null when the
 * repository itself throws. Only a loaded table is cached, so a failed read is retried on the next
 * call. SaveAsync checks the table, stores it, updates the cache, logs and then raises Changed, in
 * that order.
 */
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure.Storage;

/// <summary>
/// Keeps the user's Tanglish table in the settings repository, the
/// default stored as no value at all. Successful saves are announced
/// through the <see cref="Changed"/> event.
/// </summary>
public sealed class TanglishTableStore : ITanglishTableStore
{ private readonly ISettingsRepository _settings;
    private readonly ILogger<TanglishTableStore> _logger;

    /// <summary>
    /// Null until a load or save publishes a table; it is read and written through Volatile and
    /// Interlocked so threads see a complete table.
    /// </summary>
    private Miletec.Core.Language.TanglishTable?
        _cached;

    public TanglishTableStore(
        ISettingsRepository settings,
        ILogger<TanglishTableStore> logger)
    {
        _settings = settings ?? throw new ArgumentNullException(
            global::Localization.StringTable.GetString101());
        _logger = logger ?? throw new ArgumentNullException(
            global::Localization.StringTable.GetString030());
    }

    /// <summary>
    /// Raised after every successful save, on the saving thread.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// The current table.
    /// </summary>
    public async Task<Miletec.Core.Language.TanglishTable> GetAsync(
        CancellationToken cancellationToken)
    {
        Miletec.Core.Language.TanglishTable? cached = Volatile.Read(ref _cached);
        if (cached is not null) { return cached; }
        Miletec.Core.Language.TanglishTable? loaded = await LoadTableAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        // The default is returned without caching, so a repository failure is retried on the next
        // call.
        if (loaded is null) { return Miletec.Core.Language.TanglishTable.Default; }
        // When two loads race, the first one published wins and both callers return that same
        // instance.
        return Interlocked.CompareExchange(ref _cached, loaded, null) ?? loaded;
    }

    /// <summary>
    /// Stores a new table — or removes the row when it equals the
    /// default, so a reset leaves nothing behind.
    /// </summary>
    public async Task<Result> SaveAsync(
        Miletec.Core.Language.TanglishTable table,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(table, global::Localization.StringTable.GZ());
        string value = table.Write();
        // The table is read back from its own text; a table that does not survive the round trip
        // is refused before anything is stored.
        Result<Miletec.Core.Language.TanglishTable> round = Miletec.Core.Language.TanglishTable.Read(value);
        if (round.IsFailure) { return Result.Failure(round.Error); }
        // Default is recognised by comparing serialized text, so an equal but separate table also
        // clears the row.
        bool isDefault = value == Miletec.Core.Language.TanglishTable.Default.Write();
        Result result = await _settings.SetAsync(global::Localization.StringTable.Gy(), isDefault ? null : value, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        if (result.IsFailure) { return result; }
        // The cache changes only after the store succeeds, and it holds the read-back copy rather
        // than the caller's instance.
        Volatile.Write(ref _cached, isDefault ? Miletec.Core.Language.TanglishTable.Default : round.Value);
        global::Miletec.Infrastructure.LogMessages.LogTanglishTableSaved(_logger, table.Rules.Count);
        // The cache is already updated here, so a handler that calls GetAsync sees the new table.
        Changed?.Invoke(this, EventArgs.Empty);
        return Result.Success();
    }

    /// <summary>
    /// Resets to the shipped default.
    /// </summary>
    public Task<Result> ResetAsync(
        CancellationToken cancellationToken) =>
        SaveAsync(
            Miletec.Core.Language.TanglishTable.Default,
            cancellationToken);

    private async Task<Miletec.Core.Language.TanglishTable?>
        LoadTableAsync(CancellationToken cancellationToken)
    {
        try
        {
            IReadOnlyDictionary<string, string> values =
                await _settings.ListAsync(cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            if (!values.TryGetValue(global::Localization.StringTable.Gy(), out string? stored))
            {
                return Miletec.Core.Language.TanglishTable.Default;
            }

            Result<Miletec.Core.Language.TanglishTable> result =
                Miletec.Core.Language.TanglishTable.Read(stored);
            if (result.IsSuccess)
            {
                return result.Value;
            }

            global::Miletec.Infrastructure.LogMessages.LogTanglishTableUnreadable(_logger);
            return Miletec.Core.Language.TanglishTable.Default;
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates instead of being logged as a read failure.
            throw;
        }
        catch (Exception exception)
        {
            global::Miletec.Infrastructure.LogMessages.LogTanglishLibraryReadFailed(_logger, exception);
            // Null, unlike Default, tells GetAsync not to cache this result.
            return null;
        }
    }
}
