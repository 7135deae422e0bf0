using Miletec.Core.Accounts;

namespace Miletec.Core.Updates;

/// <summary>The state of the program rather than of the person - to ask for an update.</summary>
/// <remarks>
/// Deliberately separate from <see cref="AccountState"/> on purpose: the account's answer is the
/// server's word and does not change third-hand decided by another number. "Ask for an update, then
/// lock if ignored" sits much more easily when the account keeps saying it is fine.
/// </remarks>
public enum UpdateState
{
    /// <summary>Nothing to say - the feed was never reached, or nothing has been published yet.</summary>
    Unknown,

    /// <summary>On the one that has been published, or a newer one than it.</summary>
    Current,

    /// <summary>A release has been published, and the grace to take it is not used up yet.</summary>
    Due,

    /// <summary>Published and not taken within the ten days.</summary>
    Overdue,
}

/// <summary>
/// Reads <see cref="ReleaseInfo"/> - which version is published and when it came out - against the
/// version this is, which is the only other thing it must know.
/// </summary>
/// <remarks>
/// The grace period is measured from the <em>release</em>, not from when this computer was told: a church
/// that was offline for a fortnight should not be asked at once and then locked, when the promise was ten
/// days of the release being available. That is unattended on purpose - a system password would not make
/// this genuinely harder for a pastor, only colder, and it would be the first prompt anyone here has ever
/// seen, which is worse than the nudge.
/// </remarks>
public static class UpdateStanding
{
    /// <summary>How long a release stays available before the door closes - ten days, the same grace as the licence.</summary>
    public static readonly TimeSpan Grace = TimeSpan.FromDays(10);

    /// <summary>
    /// The last stretch of the grace, when the ask stops being quiet - so a church that chose the
    /// unattended route is still told what it is about to lose. Three days is the last weekend's worth.
    /// </summary>
    public static readonly TimeSpan Urgent = TimeSpan.FromDays(3);

    /// <summary>The state being in below.</summary>
    public static UpdateState Of(string running, ReleaseInfo? published, DateTimeOffset now)
    {
        // This is the same usability test as UpdateNotice.For, so a release that gives no notice
        // also never counts as Due or Overdue.
        if (published is null || !published.IsUsable)
        {
            return UpdateState.Unknown;
        }

        // IsBehind is false when either version cannot be read, so an unreadable running version
        // is treated as Current and is never asked to update.
        if (!VersionOrder.IsBehind(running, published.Version))
        {
            return UpdateState.Current;
        }

        // Remaining is clamped at zero, so the moment the ten days are used up the state is
        // Overdue, not Due.
        return Remaining(published, now) > TimeSpan.Zero ? UpdateState.Due : UpdateState.Overdue;
    }

    /// <summary>Left of the ten days - never negative.</summary>
    public static TimeSpan Remaining(ReleaseInfo published, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(published);

        // Released four days before now gives a since of 4 days and leaves 6 days.
        var since = now - published.ReleasedUtc;
        if (since < TimeSpan.Zero)
        {
            // A release dated ahead of this computer's clock gets the whole grace, not more than the promise.
            return Grace;
        }

        // Twelve days after release, left would be -2 days. It is clamped to zero so callers never
        // see a negative span.
        var left = Grace - since;
        return left < TimeSpan.Zero ? TimeSpan.Zero : left;
    }

    /// <summary>Whole days left, rounded up - so "ten days" is still there with a morning to go.</summary>
    public static int DaysLeft(ReleaseInfo published, DateTimeOffset now)
        => (int)Math.Ceiling(Remaining(published, now).TotalDays);

    /// <summary>Whether opening should stop - overdue, and the feed was reached.</summary>
    /// <remarks>
    /// Not "can't be asked": a church that opened offline past the grace still runs - Miletec never refuses
    /// the songs over a feed it could not reach.
    /// </remarks>
    public static bool MustUpdateNow(UpdateState state, bool feedAnswered) => state == UpdateState.Overdue && feedAnswered;
}
