using Miletec.Core.Accounts;

namespace Miletec.Core.Updates;

/// <summary>
/// Turns where you stand against the newest release into the sentence shown on Settings - in the same
/// words as every other notice - and WHEN it is worth saying at all. Pure, so none of this needs Internet
/// or a stopwatch.
/// </summary>
/// <remarks>
/// The transition note here is the same map decided on <c>AccountNotices.ForTransition</c> (lib/accounts.js):
/// the server is the same sentence however it was measured, and two notices for one situation would be the
/// same mistake in two places. Keep the two strings identical.
/// </remarks>
public static class UpdateNotice
{
    /// <summary>The published sentence once the grace period is over - kept exactly, as tests read it.</summary>
    public const string OverdueMessage = "A newer version of Miletec was released more than ten days ago and this computer is still on the old one. Nothing on screen has been interrupted, but Miletec will not open again until it is updated. Install it before your next service.";

    /// <summary>
    /// The notice for this standing, or none when there is nothing to say. Current says nothing; an
    /// unrecognised release says nothing - no version to name, so no sentence worth showing; a fresh release
    /// is asked for quietly then urgently as it runs out; and an overdue one is only ever named as the one
    /// still showing once the door is already blocked.
    /// </summary>
    public static AccountNotice? For(UpdateState state, ReleaseInfo? published, DateTimeOffset now)
    {
        // With no usable release there is no notice whatever the state, matching
        // UpdateStanding.Of, which reports Unknown here.
        if (published is null || !published.IsUsable)
        {
            return null;
        }

        // Current and Unknown fall through to null, so only Due and Overdue ever produce a notice.
        return state switch
        {
            UpdateState.Due => FreshNoticeFor(published, now),
            UpdateState.Overdue => new AccountNotice(AccountNoticeLevel.Critical, OverdueMessage)
            {
                Kind = AccountNoticeKind.UpdateOverdue,
                Version = published.VersionShown,
            },
            _ => null,
        };
    }

    private static AccountNotice FreshNoticeFor(ReleaseInfo published, DateTimeOffset now)
    {
        // This is rounded up, so 1.2 days remaining reads as 2, and 0 only once the grace is fully
        // spent.
        var days = UpdateStanding.DaysLeft(published, now);
        var version = published.VersionShown;
        // More than one day uses the sentence that names the count. One day or less uses the
        // sentence without it.
        var message = days > 1
            ? ka.lg.S() + version + ka.lg.s() + days + ka.lg.T()
            : ka.lg.S() + version + ka.lg.t();

        // Level and Kind follow different measures: Level compares the exact remaining time with
        // Urgent, and Kind compares the rounded days. With 2.5 days left, DaysLeft is 3, so the
        // notice is Critical but still UpdateAvailable.
        return new AccountNotice(UpdateStanding.Remaining(published, now) <= UpdateStanding.Urgent ? AccountNoticeLevel.Critical : AccountNoticeLevel.Warning, message)
        {
            Kind = days <= 1 ? AccountNoticeKind.UpdateEnds : AccountNoticeKind.UpdateAvailable,
            DaysLeft = days,
            Version = version,
        };
    }

    /// <summary>
    /// The more urgent of two notices - so the same length of warning whether it rose out of the account or
    /// out of the grace period. The server's notice on a tie: an ended licence is surely the thing it is
    /// naming, and the copy is the one standing.
    /// </summary>
    public static AccountNotice? MoreUrgent(AccountNotice? account, AccountNotice? update)
    {
        if (account is null)
        {
            return update;
        }

        if (update is null)
        {
            return account;
        }

        // This compares the enum values, so it depends on their declared order. Only a strictly
        // higher update level wins, so on a tie the account notice is kept.
        return update.Level > account.Level ? update : account;
    }
}
