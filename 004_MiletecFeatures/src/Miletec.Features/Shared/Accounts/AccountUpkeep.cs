using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;
using Miletec.Core.Updates;
using System.Threading;
using System.Windows.Threading;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// Keeps a running Miletec's account current from a timer on the dispatcher.
/// </summary>
/// <remarks>
/// It exists so a projector that stays on through the offline grace period proves its account while
/// it runs, rather than only at start-up. On the dispatcher like every other coordinator, so the check
/// and the cues it feeds the display settle on the UI thread (<c>Architecture.md</c>, section 4.6).
/// </remarks>
public sealed class AccountUpkeep : IAccountUpkeep, IDisposable
{
    private readonly IAccountAccess _account;
    private readonly IUpdateWatch _updates;
    private readonly ILogger<AccountUpkeep> _logger;

    // Fires every SessionUpkeep.Interval while started; each tick starts the account and update checks
    // without waiting for them.
    private readonly DispatcherTimer _timer;
    private bool _disposed;

    public AccountUpkeep(IAccountAccess account, IUpdateWatch updates, ILogger<AccountUpkeep> logger)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(logger);

        _account = account;
        _updates = updates;
        _logger = logger;
        // Binds to the constructing thread's dispatcher; the first tick comes one full interval
        // after Start, not at once.
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = SessionUpkeep.Interval };
        _timer.Tick += OnTick;
    }

    public void Start()
    {
        // Repeat calls neither restart the interval nor log twice; after Dispose this stays a
        // no-op.
        if (_disposed || _timer.IsEnabled)
        {
            return;
        }
        _timer.Start();
        // The cast truncates: an interval of 90 seconds is logged as 1 minute.
        AccountsLog.UpkeepStarted(_logger, (int)SessionUpkeep.Interval.TotalMinutes);
    }

    /// <summary>
    /// Stop leaves OnTick attached so a later Start can resume; only Dispose detaches it.
    /// </summary>
    public void Stop() => _timer.Stop();

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _timer.Stop();
        _timer.Tick -= OnTick;
    }

    // The returned tasks are discarded on purpose; only a fault thrown while starting them is caught,
    // and it is logged quietly because it can repeat on every tick for a church with no connection.
    private void OnTick(object? sender, EventArgs e)
    {
        try
        {
            // If this throws before returning a task, the update check below is skipped for this
            // tick.
            _account.RefreshAsync(CancellationToken.None);
            // The update check rides on the same timer and does not wait for the refresh above.
            _updates.CheckAsync(CancellationToken.None);
        }
        catch (Exception x)
        {
            AccountsLog.RefreshFailed(_logger, x);
        }
    }
}
