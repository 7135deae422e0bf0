using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Miletec.Core;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Updates;

namespace Miletec.Features.Shared.Updates;

/// <summary>
/// <para>Keeps track of whether what is installed is behind, and says so once when it is.</para>
///
/// <para>A check asks the release feed on behalf of the signed-in account; only one check runs at
/// a time. When the answer changes the standing of this computer, it is logged and
/// <see cref="Changed"/> is raised.</para>
/// </summary>
public sealed class UpdateWatch : IUpdateWatch
{
    private readonly IAccountAccess _account;
    private readonly IReleaseFeed _feed;
    private readonly IClock _clock;
    private readonly ILogger<UpdateWatch> _logger;
    private int _checking;

    /// <summary>Raised when what the notice would say changes.</summary>
    public event EventHandler? Changed;

    /// <inheritdoc />
    public ReleaseInfo? Published { get; private set; }

    /// <inheritdoc />
    public bool Answered { get; private set; }

    /// <inheritdoc />
    public UpdateState State => UpdateStanding.Of(AppInfo.Version, Published, _clock.UtcNow);

    /// <inheritdoc />
    public AccountNotice? Notice => UpdateNotice.For(State, Published, _clock.UtcNow);

    /// <summary>Creates the watch.</summary>
    public UpdateWatch(
        IAccountAccess account,
        IReleaseFeed feed,
        IClock clock,
        ILogger<UpdateWatch> logger)
    {
        _account = account ?? throw new ArgumentNullException(nameof(account));
        _feed = feed ?? throw new ArgumentNullException(nameof(feed));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task CheckAsync(CancellationToken cancellationToken)
    {
        var session = _account.Current;
        if (session is null) { return; }
        if (Interlocked.CompareExchange(ref _checking, 1, 0) != 0) { return; }

        try
        {
            var result = await _feed.GetCurrentAsync(session, cancellationToken);
            if (result.IsFailure) { return; }

            var was = State;
            Published = result.Value;
            Answered = true;

            if (State != was)
            {
                Report();
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception exception)
        {
            // A failure ends this one check and never the service.
            UpdatesLog.CheckFailed(_logger, exception);
        }
        finally
        {
            Interlocked.Exchange(ref _checking, 0);
        }
    }

    private void Report()
    {
        var release = Published;
        if (release is null) { return; }

        switch (State)
        {
            case UpdateState.Due:
                var left = UpdateStanding.DaysLeft(release, _clock.UtcNow);
                UpdatesLog.UpdateDue(_logger, release.VersionShown, left);
                break;

            case UpdateState.Overdue:
                UpdatesLog.UpdateOverdue(_logger, release.VersionShown);
                break;
        }
    }
}
