using Miletec.Core.Localization;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure.Storage;

/// <summary>
/// Keeps the UI language in the settings repository, English stored as
/// no value at all. It tracks the language last applied to the process
/// and a choice saved since.
/// </summary>
public sealed class UiLanguageStore : IUiLanguageStore
{ private readonly ISettingsRepository _settings;
    private readonly ILogger<UiLanguageStore> _logger;
    /// <summary>
    /// Null until a save succeeds; Chosen falls back to Current while it is.
    /// </summary>
    private Miletec.Core.Localization.UiLanguage?
        _chosen;

    /// <summary>
    /// English until LoadAsync records what was read.
    /// </summary>
    private Miletec.Core.Localization.UiLanguage
        _current =
            Miletec.Core.Localization.UiLanguage.English;

    public UiLanguageStore(
        ISettingsRepository settings,
        ILogger<UiLanguageStore> logger)
    {
        _settings = settings ?? throw new ArgumentNullException(
            global::Localization.StringTable.GetString101());
        _logger = logger ?? throw new ArgumentNullException(
            global::Localization.StringTable.GetString030());
    }

    /// <summary>
    /// The last language applied to the process.
    /// </summary>
    public Miletec.Core.Localization.UiLanguage
        Current =>
        Volatile.Read(ref _current);

    /// <summary>
    /// The language that would be applied now: the saved choice, else
    /// what the process runs.
    /// </summary>
    public Miletec.Core.Localization.UiLanguage
        Chosen =>
        Volatile.Read(ref _chosen) ?? Current;

    /// <summary>
    /// Reads the stored choice, English when unset or unreadable, and
    /// records it as what the process runs.
    /// </summary>
    public async Task<Miletec.Core.Localization.UiLanguage>
        LoadAsync(
        CancellationToken cancellationToken)
    {
        // Stays English when the key is absent, the stored code is unknown or the read throws.
        Miletec.Core.Localization.UiLanguage result =
            Miletec.Core.Localization.UiLanguage
                .English;
        try
        {
            IReadOnlyDictionary<string, string> values =
                await _settings.ListAsync(
                    cancellationToken)
                    .ConfigureAwait(
                        continueOnCapturedContext: false);
            if (
                values.TryGetValue(
                    global::Localization.StringTable.Gz(),
                    out string? stored))
            {
                Miletec.Core.Localization.UiLanguage?
                    found =
                    Miletec.Core.Localization.UiLanguage
                        .Find(stored);
                if (found is not null)
                {
                    result = found;
                }
                else
                {
                    // An unknown stored code is logged without an exception; the result stays
                    // English.
                    global::Miletec.Infrastructure.LogMessages.LogStoredLanguageFallback(_logger,
                        null);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates and leaves Current unchanged.
            throw;
        }
        catch (Exception exception)
        {
            global::Miletec.Infrastructure.LogMessages.LogStoredLanguageFallback(_logger,
                exception);
        }

        // Written on the fallback paths too, so after a completed load Current matches the
        // returned language.
        Volatile.Write(ref
            _current,
            result);
        global::Miletec.Infrastructure.LogMessages.LogLanguageShown(_logger, result.Code);
        return result;
    }

    /// <summary>
    /// Stores a supported language and records it as the current choice;
    /// the running language stays as it is.
    /// </summary>
    public async Task<Result> SaveAsync(
        Miletec.Core.Localization.UiLanguage
            language,
        CancellationToken
            cancellationToken)
    {
        ArgumentNullException
            .ThrowIfNull(
                language,
                global::Localization.StringTable.GetString219());
        // Looked up by code so the stored value is the supported instance; an unknown code fails
        // with nothing stored.
        Miletec.Core.Localization.UiLanguage?
            supported =
            Miletec.Core.Localization.UiLanguage
                .Find(language.Code);
        if (supported is null)
        {
            return Result.Failure(
                Miletec.Core.Localization
                    .UiLanguageErrors
                    .Unknown);
        }

        // English is stored as null, leaving no value behind.
        Result result = await
            _settings.SetAsync(global::Localization.StringTable.Gz(),
                    supported ==
                    Miletec.Core.Localization
                        .UiLanguage
                        .English
                        ? null
                        : supported.Code,
                    cancellationToken)
                .ConfigureAwait(
                    continueOnCapturedContext: false);
        // On failure the previous choice stays in Chosen.
        if (result.IsFailure)
        {
            return result;
        }

        // Set only after the store succeeded; Current is left alone and changes only in LoadAsync.
        Volatile.Write(ref
            _chosen,
            supported);
        global::Miletec.Infrastructure.LogMessages.LogLanguageChosen(_logger,
            supported.Code);
        return
            Result.Success()
            ;
    }
}
