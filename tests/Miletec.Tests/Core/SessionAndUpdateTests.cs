/*
 * Tests SessionGrace's offline allowance, which is measured from the last verification and guarded
 * by the furthest time seen. It also tests SessionRecovery's verdict on a restored session,
 * numeric version order, UpdateStanding's due and overdue windows, and the notices UpdateNotice
 * builds. A release whose download URL is refused counts as no release at every step.
 */
using Miletec.Core.Accounts;
using Miletec.Core.Updates;

namespace Miletec.Tests.Core;

/// <summary>The offline grace, a recovered session's verdict, version order and update standing.</summary>
public sealed class SessionAndUpdateTests
{
    private static readonly DateTimeOffset Verified = new(2026, 11, 1, 8, 0, 0, TimeSpan.Zero);

    [Fact]
    public void The_grace_runs_thirty_days_and_warns_in_the_last_seven()
    {
        // At the moment of verification, the full 30 days remain.
        Assert.Equal(TimeSpan.FromDays(30), SessionGrace.Remaining(Verified, Verified));
        Assert.False(SessionGrace.ShouldWarn(Verified, Verified.AddDays(22)));
        // 23.5 days in leaves 6.5 days, which is inside the last seven and is worded as "7 more
        // days"; half a day is worded as "about a day".
        Assert.True(SessionGrace.ShouldWarn(Verified, Verified.AddDays(23.5)));
        Assert.Contains("7 more days", SessionGrace.Warning(Verified, Verified.AddDays(23.5)), StringComparison.Ordinal);
        Assert.Contains("about a day", SessionGrace.Warning(Verified, Verified.AddDays(29.5)), StringComparison.Ordinal);
        // Grace ends at exactly 30 days, one second before that is still inside, and once it is
        // over there is no warning at all.
        Assert.True(SessionGrace.IsWithinGrace(Verified, Verified.AddDays(30) - TimeSpan.FromSeconds(1)));
        Assert.False(SessionGrace.IsWithinGrace(Verified, Verified.AddDays(30)));
        Assert.False(SessionGrace.ShouldWarn(Verified, Verified.AddDays(31)));
        Assert.Null(SessionGrace.Warning(Verified, Verified.AddDays(31)));
    }

    [Fact]
    public void Putting_the_clock_back_buys_no_grace()
    {
        var furthest = Verified.AddDays(31);

        // The third argument is the furthest time seen: with day 31 already seen, a clock that
        // shows day 2 is still past grace.
        Assert.False(SessionGrace.IsWithinGrace(Verified, Verified.AddDays(2), furthest));
        // Time left is counted from the furthest time, day 25, so 5 days remain.
        Assert.Equal(TimeSpan.FromDays(5), SessionGrace.Remaining(Verified, Verified.AddDays(1), Verified.AddDays(25)));
        // A clock set before verification gets the full 30 days back, not 33.
        Assert.Equal(TimeSpan.FromDays(30), SessionGrace.Remaining(Verified, Verified.AddDays(-3)));
        // Seen moves the furthest time forward, and a later Verified does not pull it back.
        var session = new AccountSession("user", "a@b.c", "access", "refresh", Verified, Verified).Seen(furthest).Verified(Verified.AddDays(1));
        Assert.Equal(furthest, session.FurthestSeenUtc);
        // Ran adds elapsed time, but a negative span does not move the furthest time back, so +1h
        // then -5h leaves +1h.
        Assert.Equal(furthest.AddHours(1), session.Ran(TimeSpan.FromHours(1)).Ran(TimeSpan.FromHours(-5)).FurthestSeenUtc);
    }

    [Theory]
    [InlineData(AuthError.SessionRejected, ResumeVerdict.Refused)]
    [InlineData(AuthError.AccountDisabled, ResumeVerdict.Refused)]
    [InlineData(AuthError.DeviceLimitReached, ResumeVerdict.Refused)]
    [InlineData(AuthError.Offline, ResumeVerdict.Inconclusive)]
    public void A_recovered_session_is_refused_only_on_proof(AuthError error, ResumeVerdict verdict)
    {
        // Only a rejected session, a disabled account or the device limit refuse the session;
        // being offline or unreachable leaves it inconclusive.
        Assert.Equal(verdict, SessionRecovery.Verdict(SignInOutcome.Failed(error)));
        Assert.Equal(ResumeVerdict.Inconclusive, SessionRecovery.Verdict(SignInOutcome.Unreachable(ConnectionFault.TimedOut)));
        Assert.Equal(ResumeVerdict.Verified, SessionRecovery.Verdict(SignInOutcome.Ok(new AccountSession("u", "e", "a", "r", Verified, Verified))));
    }

    [Theory]
    [InlineData("1.9.0", "1.10.0", true)]
    [InlineData("2.0.0", "1.99.99", false)]
    [InlineData("1.4.0+abc123", "1.4.0", false)]
    [InlineData("1.4.0-beta", "1.4.0", false)]
    [InlineData("1.4.0", "v1.5", false)]
    [InlineData("", "1.0.0", false)]
    public void Versions_are_ordered_by_number_not_by_text(string running, string published, bool behind)
    {
        // "1.9.0" is behind "1.10.0" by number even though it sorts after it as text. Build
        // metadata, pre-release tags, a "v" prefix and an empty string never count as behind.
        Assert.Equal(behind, VersionOrder.IsBehind(running, published));
    }

    private static ReleaseInfo Release(string version, DateTimeOffset released, string url = "https://github.com/miletec/releases/tag/v2")
        => new(version, released, url, "notes");

    [Fact]
    public void A_release_is_due_for_ten_days_then_overdue()
    {
        var released = Verified;
        var release = Release("2.0.0", released);

        // A running version equal to the release stays current however long ago it came out.
        Assert.Equal(UpdateState.Current, UpdateStanding.Of("2.0.0", release, released.AddDays(40)));
        Assert.Equal(UpdateState.Due, UpdateStanding.Of("1.0.0", release, released.AddDays(9.9)));
        // Due lasts for up to ten days and becomes overdue at exactly ten; a release dated in the
        // future is still only due.
        Assert.Equal(UpdateState.Overdue, UpdateStanding.Of("1.0.0", release, released.AddDays(10)));
        Assert.Equal(UpdateState.Due, UpdateStanding.Of("1.0.0", release, released.AddDays(-4)));
        // One hour after release, 9 days and 23 hours remain, which counts as 10 days.
        Assert.Equal(10, UpdateStanding.DaysLeft(release, released.AddHours(1)));
        Assert.True(UpdateStanding.MustUpdateNow(UpdateState.Overdue, feedAnswered: true));
        // Being overdue blocks the start only when the feed has actually answered.
        Assert.False(UpdateStanding.MustUpdateNow(UpdateState.Overdue, feedAnswered: false));
    }

    [Theory]
    [InlineData("http://github.com/miletec/releases")]
    [InlineData("https://github.com.evil.example/x")]
    [InlineData("https://user@github.com/x")]
    [InlineData("https://github.com:8443/x")]
    [InlineData("file:///C:/Windows/System32/calc.exe")]
    public void A_release_whose_download_is_not_safe_counts_as_none(string url)
    {
        var release = Release("9.0.0", Verified, url);

        Assert.False(release.IsUsable);
        Assert.Equal(UpdateState.Unknown, UpdateStanding.Of("1.0.0", release, Verified));
        // An unusable release yields Unknown standing and no notice.
        Assert.Null(UpdateNotice.For(UpdateState.Due, release, Verified));
    }

    [Fact]
    public void The_update_notice_grows_urgent_as_the_grace_runs_out()
    {
        var release = Release("2.1.0+build7", Verified);

        // One day in leaves 9 days, a warning that carries the version without its "+build7".
        var early = UpdateNotice.For(UpdateState.Due, release, Verified.AddDays(1))!;
        // With half a day left, the notice becomes critical and its kind changes to UpdateEnds.
        var late = UpdateNotice.For(UpdateState.Due, release, Verified.AddDays(9.5))!;

        Assert.Equal((AccountNoticeLevel.Warning, AccountNoticeKind.UpdateAvailable, 9, "2.1.0"), (early.Level, early.Kind, early.DaysLeft, early.Version));
        Assert.Contains("2.1.0", early.Message, StringComparison.Ordinal);
        Assert.Contains("9", early.Message, StringComparison.Ordinal);
        Assert.Equal((AccountNoticeLevel.Critical, AccountNoticeKind.UpdateEnds), (late.Level, late.Kind));
        Assert.Equal(UpdateNotice.OverdueMessage, UpdateNotice.For(UpdateState.Overdue, release, Verified.AddDays(12))!.Message);
        Assert.Null(UpdateNotice.For(UpdateState.Current, release, Verified));
    }
}
