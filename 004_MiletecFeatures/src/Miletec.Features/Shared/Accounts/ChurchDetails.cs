using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;
using System.Threading;
using System.Threading.Tasks;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// The building's name, surviving from the moment the password is accepted to the computer's own
/// title bar (<c>Architecture.md</c>, section 10.7; <c>Account.md</c>, section 2.1).
/// </summary>
/// <remarks>
/// Shared rather than per-feature for the reason <see cref="AccountUpkeep"/> is: one registration
/// serves every runtime. The name outlives the dialog, so this and not the dialog is what is disposed
/// at the end (section 12.9).
/// </remarks>
public sealed class ChurchDetails : IChurchDetails, IDisposable
{
    private readonly IAccountAccess _account;
    private readonly IChurchRegistry _registry;
    private readonly ILogger<ChurchDetails> _logger;
    private bool _disposed;

    public ChurchDetails(IAccountAccess account, IChurchRegistry registry, ILogger<ChurchDetails> logger)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(registry);
        ArgumentNullException.ThrowIfNull(logger);

        _account = account;
        _registry = registry;
        _logger = logger;
        // The wiring lives on one type rather than in every feature's title binding (above).
        _account.Changed += OnAccountChanged;
    }

    /// <summary>
    /// The one project's name, or <see langword="null"/> while nobody is signed in.
    /// </summary>
    /// <remarks>
    /// Cached rather than asked of the server again: the title answers a comparison, not a round trip
    /// (<c>Architecture.md</c>, section 10.7).
    /// </remarks>
    public string? Name { get; private set; }

    public event EventHandler? Changed;

    /// <summary>
    /// Returns the registry's result whether or not the name was kept, so the caller sees any
    /// failure.
    /// </summary>
    public async Task<Result<string>> LoadAsync(CancellationToken cancellationToken)
    {
        // The session is read once, before the await, and that one session is what the registry is
        // asked about.
        AccountSession? session = _account.Current;
        if (session is null)
        {
            // Nobody signed in has no building.
            return Result<string>.Failure(SignedOut);
        }
        Result<string> result = await _registry.GetNameAsync(session, cancellationToken).ConfigureAwait(true);
        // Checked again after the await: a sign-out during the request has already run
        // OnAccountChanged, and adopting the name now would bring it back.
        if (result.IsSuccess && _account.IsSignedIn)
        {
            Adopt(result.Value);
        }
        return result;
    }

    public void Dispose()
    {
        // A second Dispose does nothing, and the handler is never removed twice.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _account.Changed -= OnAccountChanged;
    }

    // Someone else's name would be a privacy failure rather than a stale one: the instance may outlive
    // a sign-out, so the name is dropped as soon as nobody is signed in.
    private void OnAccountChanged(object? sender, EventArgs e)
    {
        // A change while someone is still signed in leaves the cached name as it is.
        if (_account.IsSignedIn || Name is null)
        {
            return;
        }
        Name = null;
        AccountsLog.ChurchNameForgotten(_logger);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Adopt(string name)
    {
        Name = name;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private static Error SignedOut { get; } = new Error(
        "church.signed_out",
        "Nobody is signed in on this computer.");
}
