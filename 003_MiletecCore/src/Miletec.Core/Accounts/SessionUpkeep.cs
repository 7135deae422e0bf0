namespace Miletec.Core.Accounts;

/// <summary>
/// The reason and the rhythm for keeping a recovered sign-in true (3.334.3.1).
/// </summary>
public static class SessionUpkeep
{
    /// <summary>How soon the renewal is due.</summary>
    public static readonly TimeSpan RefreshWithin = TimeSpan.FromMinutes(10);

    /// <summary>How often the upkeep looks, once active.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Whether the recovered sign-in wants keeping true now — while running
    /// offline, or when the access token ends within <see cref="RefreshWithin"/>
    /// (3.334.3.1).
    /// </summary>
    public static bool IsDue(AccountSession session, bool runningOffline, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(session);
        return runningOffline || session.AccessExpiresUtc - now < RefreshWithin;
    }
}
