namespace Miletec.Core.Remote;

/// <summary>
/// Tracks how many relays are open for each device and refuses the one past a
/// limit.
///
/// Counting is per device, so one device at its limit does not affect any
/// other.
/// </summary>
public sealed class ConnectionLimit
{
    /// <summary>Default limit of open connections per device.</summary>
    public const int PerDevice = 8;

    /// <summary>
    /// All counts are read and written under this one lock, so a check and its increment cannot
    /// interleave with another caller.
    /// </summary>
    private readonly Lock Guard = new();
    private readonly Dictionary<string, int> Open = new(StringComparer.Ordinal);
    private readonly int Limit;

    public ConnectionLimit(int limit = PerDevice)
    {
        // A limit below 1 would refuse every relay.
        ArgumentOutOfRangeException.ThrowIfLessThan(limit, 1);
        Limit = limit;
    }

    /// <summary>Registers a relay; false means this device is at its limit.</summary>
    public bool TryEnter(string device)
    {
        ArgumentNullException.ThrowIfNull(device);

        using (Guard.EnterScope())
        {
            // A device with nothing open has no entry and counts as 0.
            var current = Open.GetValueOrDefault(device);
            if (current >= Limit) return false;

            Open[device] = current + 1;
            return true;
        }
    }

    /// <summary>
    /// Releases one connection. The caller owns calling this exactly once per
    /// successful <see cref="TryEnter"/> - a relay whose action threw must
    /// still reach it, hence its position in the caller's <c>finally</c>.
    /// </summary>
    public void Exit(string device)
    {
        ArgumentNullException.ThrowIfNull(device);

        using (Guard.EnterScope())
        {
            var current = Open.GetValueOrDefault(device);
            // Dropping the entry at the last release keeps only devices with open relays; an
            // unmatched Exit leaves the count at 0, never negative.
            if (current <= 1) Open.Remove(device);
            else Open[device] = current - 1;
        }
    }

    /// <summary>How many a device currently has open.</summary>
    public int OpenFor(string device)
    {
        using (Guard.EnterScope())
        {
            return Open.GetValueOrDefault(device);
        }
    }
}
