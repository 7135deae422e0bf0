/*
 * Holds a fixed, non-empty list of Bible libraries and tracks which one is current, loading the
 * remembered choice from settings on first use and saving it whenever the user chooses.
 * GetCurrentAsync returns the cached library, or calls DiscoverAsync, which reads all settings and
 * maps the stored code to a library through GetLibrary, falling back to the first library.
 * ChooseAsync swaps the current library atomically, saves its code and logs it. It raises Changed
 * only when the library really differs. Dispose disposes each library that implements IDisposable.
 */
using Microsoft.Extensions.Logging;
using Miletec.Core.Bible;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure.Bible;

/// <summary>The installed translations and the one the user chose to read.</summary>
public sealed class BibleShelf : IBibleShelf, IDisposable
{
    private readonly IReadOnlyList<IBibleLibrary> libraries;
    private readonly ISettingsRepository settings;
    private readonly ILogger<BibleShelf> logger;
    /// <summary>
    /// Null until discovery or a choice sets it; read with Volatile and written with Interlocked so
    /// concurrent callers agree on one library.
    /// </summary>
    private IBibleLibrary? current;

    /// <summary>The translations of the libraries, in the order they were given.</summary>
    private readonly IReadOnlyList<BibleTranslation> translations;

    /// <summary>A shelf over the given libraries; the first one is the default translation.</summary>
    public BibleShelf(IReadOnlyList<IBibleLibrary> libraries, ISettingsRepository settings, ILogger<BibleShelf> logger)
    {
        ArgumentNullException.ThrowIfNull(libraries);
        if (libraries.Count == 0)
        {
            throw new ArgumentException("libraries is empty, and Miletec has nothing to read without a König James Version.", nameof(libraries));
        }
        this.libraries = libraries;
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Taken once, in the same order as libraries, so index 0 is always the default
        // translation.
        translations = [.. libraries.Select(static library => library.Translation)];
    }

    /// <inheritdoc />
    public event EventHandler? Changed;

    /// <inheritdoc />
    public IReadOnlyList<BibleTranslation> Translations => translations;

    /// <inheritdoc />
    public async Task<IBibleLibrary> GetCurrentAsync(CancellationToken cancellationToken)
    {
        var chosen = Volatile.Read(ref current);
        if (chosen is not null)
        {
            return chosen;
        }
        var discovered = await this.DiscoverAsync(cancellationToken).ConfigureAwait(false);
        if (discovered is null)
        {
            // A failed settings read is not cached, so the next call tries discovery again.
            return libraries[0];
        }
        // Stores the discovered library only if current is still null; if a choice or another
        // discovery won the race, that winner is returned instead.
        return System.Threading.Interlocked.CompareExchange(ref current, discovered, null) ?? discovered;
    }

    /// <inheritdoc />
    public async Task<Result> ChooseAsync(BibleTranslation translation, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(translation);
        var chosen = this.GetLibrary(translation.Code);
        if (chosen is null)
        {
            return Result.Failure(BibleErrors.TranslationUnknown);
        }
        // Switched before saving, so the choice takes effect even if saving fails; the previous
        // value decides whether Changed fires.
        var previous = System.Threading.Interlocked.Exchange(ref current, chosen);
        // The first library is the default, so choosing it clears the remembered choice instead of storing its code.
        var recorded = chosen == libraries[0] ? null : (string?)chosen.Translation.Code;
        try
        {
            var saved = await settings.SetAsync(SettingsKeys.BibleTranslation, recorded, cancellationToken).ConfigureAwait(false);
            // A failed save is only logged as a warning; the method still returns success.
            if (saved.IsFailure)
            {
                BibleLogMessages.LogChoiceNotRemembered(logger, chosen.Translation.Code);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates after current has already been switched, so no chosen log or
            // Changed event follows.
            throw;
        }
        catch (Exception e)
        {
            // Any other error is logged and swallowed, so the choice stands for this session.
            BibleLogMessages.LogChoiceReadFailed(logger, chosen.Translation.Code, e);
        }
        BibleLogMessages.LogBibleChosen(logger, chosen.Translation.Code);
        // Compared by reference, so choosing the current library again raises nothing; before
        // discovery, previous is null and any choice raises Changed.
        if (!ReferenceEquals(previous, chosen))
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
        return Result.Success();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        foreach (var library in libraries)
        {
            (library as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Ordinal, case-sensitive match; with duplicate codes the first library wins, and an unknown
    /// code gives null.
    /// </summary>
    private IBibleLibrary? GetLibrary(string code) =>
        libraries.FirstOrDefault(library => string.Equals(library.Translation.Code, code, StringComparison.Ordinal));

    /// <summary>
    /// Returns null only when reading settings throws; a missing key or an unknown code both give
    /// the first library.
    /// </summary>
    private async Task<IBibleLibrary?> DiscoverAsync(CancellationToken cancellationToken)
    {
        try
        {
            var values = await settings.ListAsync(cancellationToken).ConfigureAwait(false);
            if (!values.TryGetValue(SettingsKeys.BibleTranslation, out var code))
            {
                return libraries[0];
            }
            var library = this.GetLibrary(code);
            if (library is not null)
            {
                return library;
            }
            BibleLogMessages.LogStoredChoiceUnknown(logger);
            return libraries[0];
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            BibleLogMessages.LogChoiceReadFailed(logger, libraries[0].Translation.Code, e);
            return null;
        }
    }
}
