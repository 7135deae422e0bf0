namespace Miletec.Core.Accounts;

/// <summary>
/// The sign-in a church machine holds between visits, as the extra (3.315):
/// who it is, the proof that it signed in, and how long that proof stays good.
/// </summary>
/// <remarks>
/// <para>
/// The two tokens are why a frame need not stop while the proof is renewed.
/// The access token answers every request. The refresh token is the ticket to
/// trade for a new one. They are not interchangeable, and a request is never
/// answered with the one meant to renew.
/// </para>
/// <para>
/// It is what remains when the internet does not —
/// while it holds and within its grace, the church plays.
/// </para>
/// </remarks>
public sealed record AccountSession(
    string UserId,
    string Email,
    string AccessToken,
    string RefreshToken,
    DateTimeOffset AccessExpiresUtc,
    DateTimeOffset LastVerifiedUtc,
    DateTimeOffset FurthestSeenUtc = default)
{
    /// <summary>Whether this session can be trusted at all: an identity and a ticket to renew.</summary>
    public bool IsUsable =>
        !string.IsNullOrEmpty(UserId) && !string.IsNullOrEmpty(RefreshToken);

    /// <summary>
    /// Whether the access token is gone or about to go — soon enough that a
    /// request made now could arrive dead (3.334.3.3).
    /// </summary>
    public bool NeedsRefresh(DateTimeOffset now) =>
        AccessExpiresUtc - now < TimeSpan.FromMinutes(1);

    /// <summary>The same sign-in, with its clock at a moment it was reached.</summary>
    public AccountSession Verified(DateTimeOffset now) =>
        Seen(now) with { LastVerifiedUtc = now };

    /// <summary>
    /// The same sign-in, with the furthest the clock has been seen moved on to
    /// <paramref name="now"/> if that is later (3.334.4).
    /// </summary>
    public AccountSession Seen(DateTimeOffset now) =>
        now > FurthestSeenUtc ? this with { FurthestSeenUtc = now } : this;

    /// <summary>
    /// The same sign-in, with its furthest-seen moved on by time the app has
    /// been running (3.334.7). Unlike <see cref="Seen"/>, this moves the
    /// high-water mark itself — the caller has measured real time passing on
    /// the stopwatch, and this has no other way to follow it. Nothing runs in
    /// reverse, so a non-positive gap changes nothing.
    /// </summary>
    public AccountSession Ran(TimeSpan elapsed) =>
        elapsed > TimeSpan.Zero ? this with { FurthestSeenUtc = FurthestSeenUtc + elapsed } : this;
}
