/*
 * Tests UpdateWatch as App uses it at start-up, where its State and Answered go into
 * UpdateStanding.MustUpdateNow. It also tests ChurchDetails, which loads the church name for the
 * current session and forgets it when the account signs out. The nested classes are test
 * implementations of the feed, clock, registry and account interfaces. Feed's answer and
 * Registry's pending task can be changed between calls, and Account raises Changed only on
 * SignOut.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;
using Miletec.Core.Updates;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Updates;

namespace Miletec.Tests.Features;

/// <summary>
/// What runs beside the account: the start-up update check as App joins it (<see cref="UpdateWatch"/>
/// then <see cref="UpdateStanding.MustUpdateNow"/>) and the church's name (<see cref="ChurchDetails"/>).
/// </summary>
public sealed class AccountServicesTests
{
    /// <summary>
    /// Every check reads this instant through Clock, so release ages are exact.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 10, 12, 0, 0, TimeSpan.Zero);

    private static readonly AccountSession Session =
        new("user-1", "church@example.org", "access", "refresh", Now.AddHours(1), Now);

    [Fact]
    public async Task A_release_published_past_the_grace_stops_the_start_and_a_fresh_one_only_asks()
    {
        // A release from 11 days ago is past the ten-day window, so it comes out overdue.
        var feed = new Feed(Result<ReleaseInfo?>.Success(Release(Now.AddDays(-11))));
        var watch = new UpdateWatch(new Account(Session), feed, new Clock(), NullLogger<UpdateWatch>.Instance);
        var changed = 0;
        watch.Changed += (_, _) => changed++;

        await watch.CheckAsync(CancellationToken.None);

        Assert.Equal(UpdateState.Overdue, watch.State);
        Assert.True(UpdateStanding.MustUpdateNow(watch.State, watch.Answered));
        // Each check that changes the state raises Changed once.
        Assert.Equal(1, changed);

        // A release from 2 days ago is only due, so the start goes on and the notice just offers
        // the update.
        feed.Answer = Result<ReleaseInfo?>.Success(Release(Now.AddDays(-2)));
        await watch.CheckAsync(CancellationToken.None);

        Assert.Equal(UpdateState.Due, watch.State);
        Assert.False(UpdateStanding.MustUpdateNow(watch.State, watch.Answered));
        Assert.Equal(AccountNoticeKind.UpdateAvailable, watch.Notice!.Kind);
    }

    [Fact]
    public async Task Without_an_answer_or_a_session_nothing_blocks_the_start()
    {
        // A failed feed leaves Answered false, which never blocks the start.
        var failing = new Feed(Result<ReleaseInfo?>.Failure(new Error("offline", "No answer.")));
        var watch = new UpdateWatch(new Account(Session), failing, new Clock(), NullLogger<UpdateWatch>.Instance);
        await watch.CheckAsync(CancellationToken.None);
        Assert.False(watch.Answered);
        Assert.False(UpdateStanding.MustUpdateNow(watch.State, watch.Answered));

        var overdue = new Feed(Result<ReleaseInfo?>.Success(Release(Now.AddDays(-30))));
        var signedOut = new UpdateWatch(new Account(null), overdue, new Clock(), NullLogger<UpdateWatch>.Instance);
        await signedOut.CheckAsync(CancellationToken.None);
        // With no session signed in, the feed is never asked.
        Assert.Equal(0, overdue.Asked);
        Assert.False(UpdateStanding.MustUpdateNow(signedOut.State, signedOut.Answered));
    }

    [Fact]
    public async Task The_church_name_is_fetched_for_the_session_and_dropped_at_sign_out()
    {
        var account = new Account(Session);
        var registry = new Registry();
        using var details = new ChurchDetails(account, registry, NullLogger<ChurchDetails>.Instance);

        Result<string> loaded = await details.LoadAsync(CancellationToken.None);

        Assert.Equal("Grace Chapel", loaded.Value);
        Assert.Equal("Grace Chapel", details.Name);
        // The registry is handed the same session object the account holds.
        Assert.Same(Session, registry.AskedFor);

        account.SignOut();
        // Signing out clears the name, and loading without a session fails.
        Assert.Null(details.Name);
        Assert.True((await details.LoadAsync(CancellationToken.None)).IsFailure);

        var leaving = new Account(Session);
        using var late = new ChurchDetails(leaving, registry, NullLogger<ChurchDetails>.Instance);
        // A pending task holds the registry's answer back until the account has signed out.
        registry.Pending = new();
        var asked = late.LoadAsync(CancellationToken.None);
        leaving.SignOut();
        registry.Pending.SetResult(Result<string>.Success("Grace Chapel"));
        await asked;
        // The name that arrives after sign-out is dropped.
        Assert.Null(late.Name);
    }

    private static ReleaseInfo Release(DateTimeOffset released) =>
        new("99.0.0", released, "https://github.com/miletec/miletec/releases/latest", "Fixes.");

    /// <summary>
    /// Counts each request in Asked and returns whatever Answer holds at that moment.
    /// </summary>
    private sealed class Feed(Result<ReleaseInfo?> answer) : IReleaseFeed
    {
        public Result<ReleaseInfo?> Answer { get; set; } = answer;

        public int Asked { get; private set; }

        public Task<Result<ReleaseInfo?>> GetCurrentAsync(AccountSession session, CancellationToken cancellationToken)
        {
            Asked++;
            return Task.FromResult(Answer);
        }
    }

    private sealed class Clock : IClock
    {
        public DateTimeOffset UtcNow => Now;
    }

    private sealed class Registry : IChurchRegistry
    {
        public AccountSession? AskedFor { get; private set; }

        /// <summary>
        /// When Pending is set, the answer waits on its task; otherwise a name is returned at once.
        /// </summary>
        public TaskCompletionSource<Result<string>>? Pending { get; set; }

        public Task<Result<string>> GetNameAsync(AccountSession session, CancellationToken cancellationToken)
        {
            AskedFor = session;
            return Pending?.Task ?? Task.FromResult(Result<string>.Success("Grace Chapel"));
        }
    }

    /// <summary>
    /// Only SignOut raises Changed. Notice is always null, and sign-in and restore throw if they
    /// are called.
    /// </summary>
    private sealed class Account(AccountSession? session) : IAccountAccess
    {
        public event EventHandler? Changed;

        public AccountSession? Current { get; private set; } = session;

        public bool IsSignedIn => Current is not null;

        public void SignOut()
        {
            Current = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public AccountNotice? Notice => null;

        public Task RefreshAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task<SignInOutcome> RestoreAsync(CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken) =>
            throw new NotSupportedException();

        /// <summary>
        /// SignOutAsync does nothing, unlike SignOut, which clears the session and raises Changed.
        /// </summary>
        public Task SignOutAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
