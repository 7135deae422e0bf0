namespace Miletec.Core.Accounts;

/// <summary>
/// How long a church keeps playing with no way to tell whether their sign-in
/// still stands — the reason offline worship does not stop mid-service (3.315).
/// </summary>
/// <remarks>
/// A service the service could not reach must not end over it. So while the
/// sign-in cannot be confirmed, it is trusted for a while, and the trust runs
/// out on its own. The church is warned well before it does.
/// </remarks>
public static class SessionGrace
{
    /// <summary>How long, since the sign-in was last confirmed, it is trusted with no way to confirm it.</summary>
    public static readonly TimeSpan Period = TimeSpan.FromDays(30);

    /// <summary>How soon before the end the church is told the internet is wanted again.</summary>
    public static readonly TimeSpan WarnWithin = TimeSpan.FromDays(7);

    /// <summary>
    /// How much trust remains since the sign-in was last confirmed, however the
    /// clock has since run — <see cref="Period"/> less what the wall clock and
    /// the furthest reading seen have each measured, whichever is later.
    /// </summary>
    /// <remarks>
    /// <c>now</c> is the wall clock, and wall time measures offline as it really
    /// passes — but the wall clock is the thing someone may have put back, so it
    /// alone cannot be trusted to say how long has passed (3.334.4).
    /// <c>furthestSeenUtc</c> is the highest moment the app has computed with:
    /// it cannot go backward while the app runs, so the elapsed time measured
    /// from it cannot be argued away that way. <b>It dies with the app</b> — a
    /// restart restarts the count — which is why it stays a separate input
    /// rather than the whole clock: a session <em>recovered</em> thirty days
    /// ago is still expired, even though the process is new today, because the
    /// wall measurement says so.
    /// It defaults to <c>default</c> — year 1, far in the past — so a caller
    /// that has not kept one measures on the wall clock alone.
    /// </remarks>
    public static TimeSpan Remaining(
        DateTimeOffset lastVerifiedUtc,
        DateTimeOffset now,
        DateTimeOffset furthestSeenUtc = default)
    {
        TimeSpan elapsed = Effective(now, furthestSeenUtc) - lastVerifiedUtc;
        if (elapsed < TimeSpan.Zero)
        {
            return Period;
        }

        TimeSpan left = Period - elapsed;
        return left < TimeSpan.Zero ? TimeSpan.Zero : left;
    }

    /// <summary>
    /// The moment the app holds itself to: the wall clock, unless something has
    /// already seen a later one (3.334.4).
    /// </summary>
    public static DateTimeOffset Effective(DateTimeOffset now, DateTimeOffset furthestSeenUtc)
        => furthestSeenUtc > now ? furthestSeenUtc : now;

    /// <summary>Whether the trust is still good, however the clock has since run (see <see cref="Remaining"/>).</summary>
    public static bool IsWithinGrace(
        DateTimeOffset lastVerifiedUtc,
        DateTimeOffset now,
        DateTimeOffset furthestSeenUtc = default)
        => Remaining(lastVerifiedUtc, now, furthestSeenUtc) > TimeSpan.Zero;

    /// <summary>Whether the church should be told, and is not yet simply without it.</summary>
    public static bool ShouldWarn(
        DateTimeOffset lastVerifiedUtc,
        DateTimeOffset now,
        DateTimeOffset furthestSeenUtc = default)
    {
        TimeSpan left = Remaining(lastVerifiedUtc, now, furthestSeenUtc);
        return left > TimeSpan.Zero && left <= WarnWithin;
    }

    /// <summary>Warning words, or null when there is nothing owed.</summary>
    public static string? Warning(
        DateTimeOffset lastVerifiedUtc,
        DateTimeOffset now,
        DateTimeOffset furthestSeenUtc = default)
    {
        if (!ShouldWarn(lastVerifiedUtc, now, furthestSeenUtc))
        {
            return null;
        }

        int days = (int)Math.Ceiling(Remaining(lastVerifiedUtc, now, furthestSeenUtc).TotalDays);
        return days > 1
            ? $"This church still has ability {days} more days, before this computer must reach the internet again to keep playing."
            : "This church still has ability for about a day, before this computer must reach the internet again to keep playing.";
    }
}
