using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using System.Threading;
using System.Threading.Tasks;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// The church's sign-in on this computer: brought back at start, asked for when there is none, kept
/// true while Miletec runs, and carried through the offline grace period.
/// </summary>
/// <remarks>
/// A sign-in only counts once the account's device slot for this computer is held: the token grant
/// proves the password, the claim proves the licence. A check that reached nobody proves nothing
/// either way, so the stored sign-in carries on while <see cref="SessionGrace"/> allows.
/// </remarks>
public sealed class AccountAccess : IAccountAccess
{
    private readonly IAccountGateway _gateway;
    private readonly ISessionStore _store;
    private readonly IDeviceIdentity _device;
    private readonly IClock _clock;
    private readonly ILogger<AccountAccess> _logger;

    // One check at a time: a refresh token is spent by the first that uses it.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Stopwatch timestamp from which running time is counted. It is monotonic, so a wall-clock
    /// change cannot stretch or shrink the time added through Ran.
    /// </summary>
    private long _ranFrom;
    /// <summary>
    /// Set by Adopt and passed to SessionUpkeep.IsDue, so the schedule for the next check depends
    /// on whether the last one reached the service.
    /// </summary>
    private bool _runningOffline;
    /// <summary>
    /// Once set, RefreshAsync stops checking. Only a new sign-in or a sign-out clears it, and
    /// Notice keeps reporting it.
    /// </summary>
    private bool _refusedWhileRunning;
    /// <summary>
    /// Set when the store refused the last write. The session still runs from memory, and Notice
    /// says it was not saved.
    /// </summary>
    private bool _unsaved;

    public AccountAccess(
        IAccountGateway gateway,
        ISessionStore store,
        IDeviceIdentity device,
        IClock clock,
        ILogger<AccountAccess> logger)
    {
        ArgumentNullException.ThrowIfNull(gateway);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(logger);

        _gateway = gateway;
        _store = store;
        _device = device;
        _clock = clock;
        _logger = logger;
    }

    public AccountSession? Current { get; private set; }

    public bool IsSignedIn => Current is not null;

    /// <summary>What the church needs told about the sign-in now, or <see langword="null"/>.</summary>
    public AccountNotice? Notice => Current is { } session
        ? AccountNotice.For(_refusedWhileRunning, _unsaved, session.LastVerifiedUtc, _clock.UtcNow, session.FurthestSeenUtc)
        : null;

    public event EventHandler? Changed;

    /// <summary>
    /// Returns without taking the gate when nothing usable is stored or the gateway is
    /// unconfigured. AuthError.None tells the sign-in window there is nothing to explain.
    /// </summary>
    public async Task<SignInOutcome> RestoreAsync(CancellationToken cancellationToken = default)
    {
        AccountSession? stored = _store.Read();
        if (stored is null || !stored.IsUsable)
        {
            // Nothing to bring back: the sign-in window asks, with nothing to explain.
            return SignInOutcome.Failed(AuthError.None);
        }
        if (!_gateway.IsConfigured)
        {
            return SignInOutcome.Failed(AuthError.NotConfigured);
        }

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(true);
        try
        {
            // Taken before the check, so Verified and Seen stamp the moment the check began rather
            // than when it returned.
            DateTimeOffset now = _clock.UtcNow;
            SignInOutcome outcome;
            try
            {
                outcome = await CheckAsync(stored, cancellationToken).ConfigureAwait(true);
            }
            catch (Exception x) when (x is not OperationCanceledException)
            {
                AccountsLog.RestoreFailed(_logger, x);
                outcome = SignInOutcome.Failed(AuthError.ServiceUnavailable);
            }

            switch (SessionRecovery.Verdict(outcome))
            {
                case ResumeVerdict.Verified:
                    Adopt(outcome.Session!.Verified(now), offline: false);
                    AccountsLog.SignedIn(_logger);
                    return SignInOutcome.Ok(Current!);
                case ResumeVerdict.Refused:
                    // Current is left as it was. Only the stored copy is forgotten, so the next
                    // start asks again.
                    _store.Clear();
                    return outcome;
                default:
                    // Tokens renewed by a half-finished check take precedence over the stored
                    // ones, because the stored refresh token is already spent.
                    AccountSession kept = (outcome.Session ?? stored).Seen(now);
                    // Past grace the sign-in is neither adopted nor cleared from the store.
                    if (!SessionGrace.IsWithinGrace(kept.LastVerifiedUtc, now, kept.FurthestSeenUtc))
                    {
                        return SignInOutcome.Failed(AuthError.GraceExpired);
                    }
                    Adopt(kept, offline: true);
                    return SignInOutcome.Ok(kept);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        if (!_gateway.IsConfigured)
        {
            return SignInOutcome.Failed(AuthError.NotConfigured);
        }

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(true);
        try
        {
            SignInOutcome signedIn = await _gateway
                .SignInAsync(SignInValidation.NormaliseEmail(email), password, cancellationToken)
                .ConfigureAwait(true);
            if (!signedIn.Succeeded)
            {
                return signedIn;
            }

            // At the limit this carries the new session and the other computers, to release one from.
            SignInOutcome claimed = await _gateway.ClaimAsync(signedIn.Session!, cancellationToken).ConfigureAwait(true);
            if (!claimed.Succeeded)
            {
                return claimed;
            }

            // A fresh sign-in lifts a refusal met while running, so RefreshAsync starts checking
            // again.
            _refusedWhileRunning = false;
            Adopt(claimed.Session!.Verified(_clock.UtcNow), offline: false);
            AccountsLog.SignedIn(_logger);
            return SignInOutcome.Ok(Current!);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return SignInOutcome.Failed(AuthError.Cancelled);
        }
        catch (Exception x)
        {
            AccountsLog.SignInRequestFailed(_logger, x);
            return SignInOutcome.Failed(AuthError.Unexpected);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // A tick that finds a check still running leaves it to finish.
        if (Current is null || !await _gate.WaitAsync(0, cancellationToken).ConfigureAwait(true))
        {
            return;
        }

        try
        {
            // Checked again inside the gate: a sign-out may have finished between the first test
            // and getting the gate.
            if (Current is not { } running || _refusedWhileRunning)
            {
                return;
            }

            DateTimeOffset now = _clock.UtcNow;
            // The time run since the last stamp is added, and the stamp is reset at once so no
            // interval is counted twice. This update is not written to the store.
            AccountSession session = running.Ran(Stopwatch.GetElapsedTime(_ranFrom)).Seen(now);
            _ranFrom = Stopwatch.GetTimestamp();
            Current = session;
            if (!SessionUpkeep.IsDue(session, _runningOffline, now))
            {
                return;
            }

            SignInOutcome outcome;
            try
            {
                outcome = await CheckAsync(session, cancellationToken).ConfigureAwait(true);
            }
            catch (Exception x) when (x is not OperationCanceledException)
            {
                AccountsLog.RefreshFailed(_logger, x);
                outcome = SignInOutcome.Failed(AuthError.ServiceUnavailable);
            }

            switch (SessionRecovery.Verdict(outcome))
            {
                case ResumeVerdict.Verified:
                    Adopt(outcome.Session!.Verified(now), offline: false);
                    AccountsLog.Reverified(_logger);
                    break;
                case ResumeVerdict.Refused:
                    // Nothing on screen stops; the next start asks for a sign-in.
                    _refusedWhileRunning = true;
                    _store.Clear();
                    AccountsLog.RefusedWhileRunning(_logger);
                    Changed?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    // An unreachable check keeps any tokens it renewed, for the same reason as in
                    // RestoreAsync.
                    Adopt(outcome.Session ?? session, offline: true);
                    break;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Gives this computer's device slot back and forgets the sign-in here.</summary>
    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(true);
        try
        {
            if (Current is { } session && _gateway.IsConfigured)
            {
                // Offline the slot stays taken until the church releases it from another computer.
                await _gateway.ReleaseAsync(session, _device.Id, cancellationToken).ConfigureAwait(true);
            }

            _store.Clear();
            Current = null;
            _runningOffline = false;
            _refusedWhileRunning = false;
            _unsaved = false;
            AccountsLog.SignedOut(_logger);
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// A refresh and then the confirming claim: the worst of the two is the outcome. Tokens a refresh
    /// renewed are kept even when the claim reached nobody, since the old refresh token is spent.
    /// </summary>
    private async Task<SignInOutcome> CheckAsync(AccountSession session, CancellationToken cancellationToken)
    {
        // A failed refresh returns before any claim is tried, so a refused or unreachable refresh
        // never uses the device slot.
        SignInOutcome refreshed = await _gateway.RefreshAsync(session, cancellationToken).ConfigureAwait(true);
        if (!refreshed.Succeeded)
        {
            return refreshed;
        }

        SignInOutcome claimed = await _gateway.ClaimAsync(refreshed.Session!, cancellationToken).ConfigureAwait(true);
        // A claim that failed but still carries a session, such as the device-limit case, is
        // passed on as it is. Otherwise the renewed session is attached to the failure.
        return claimed.Succeeded || claimed.Session is not null
            ? claimed
            : SignInOutcome.FailedAfterRenewal(claimed.Error, refreshed.Session!, claimed.Fault);
    }

    /// <summary>
    /// Changed is raised last, so handlers read Notice with Current, the offline flag and the
    /// unsaved flag already set.
    /// </summary>
    private void Adopt(AccountSession session, bool offline)
    {
        Current = session;
        _runningOffline = offline;
        _ranFrom = Stopwatch.GetTimestamp();
        _unsaved = !_store.Write(session);
        if (_unsaved)
        {
            AccountsLog.SessionNotPersisted(_logger);
        }
        if (offline)
        {
            TimeSpan left = SessionGrace.Remaining(session.LastVerifiedUtc, _clock.UtcNow, session.FurthestSeenUtc);
            // Rounded up, so 2.1 days left is logged as 3 and the last partial day still logs as
            // 1.
            AccountsLog.RunningOffline(_logger, (int)Math.Ceiling(left.TotalDays));
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
