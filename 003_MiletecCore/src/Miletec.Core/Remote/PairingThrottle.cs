namespace Miletec.Core.Remote;

/// <summary>
/// Bounds how often and how many times a connection may try the key.
/// It is handed the clock rather than reading it.
/// </summary>
/// <remarks>
/// Two buckets answer two different questions, and neither one alone
/// suffices. The network bucket caps every try together, however many
/// connections they arrive over. Devices are also counted: each may try
/// only <see cref="DeviceBurst"/> keys, with a longer
/// <see cref="DeviceInterval"/> between, so one device cannot spend the
/// whole network budget.
/// </remarks>
public sealed class PairingThrottle
{
    /// <summary>How often the shared network bucket gains a try.</summary>
    public static readonly TimeSpan NetworkInterval = TimeSpan.FromMilliseconds(500);

    public const int NetworkBurst = 4;

    /// <summary>How often each device's bucket gains a try.</summary>
    public static readonly TimeSpan DeviceInterval = TimeSpan.FromSeconds(2);

    public const int DeviceBurst = 3;

    /// <summary>A ceiling on the remembered devices.</summary>
    public const int MaxDevices = 256;

    private readonly Lock guard = new();
    private readonly TokenBucket network = new(NetworkBurst, NetworkInterval);
    private readonly Dictionary<string, TokenBucket> devices = new(StringComparer.Ordinal);

    /// <summary>
    /// Spends a try against both buckets, or against neither - whichever runs
    /// dry refuses it, and neither is charged for the other.
    /// </summary>
    /// <param name="device">The device identifier the connection presented.</param>
    public bool TryTake(string device, long nowMilliseconds)
    {
        ArgumentNullException.ThrowIfNull(device);

        lock (guard)
        {
            if (!devices.TryGetValue(device, out var bucket))
            {
                if (devices.Count >= MaxDevices)
                    Prune(nowMilliseconds);

                // Prune forgets only devices whose buckets have refilled, so
                // an attacker cannot evict recently-active devices by
                // presenting new identifiers. A new device is refused while
                // the register is still full.
                if (devices.Count >= MaxDevices)
                    return false;

                bucket = new TokenBucket(DeviceBurst, DeviceInterval);
                devices[device] = bucket;
            }

            // Check both before spending either: a refusal spends nothing.
            if (!bucket.Has(nowMilliseconds) || !network.Has(nowMilliseconds))
                return false;

            bucket.Spend();
            network.Spend();
            return true;
        }
    }

    // A device whose bucket has refilled has nothing left worth
    // remembering: a fresh bucket would hold the same budget.
    private void Prune(long now)
    {
        var stale = devices
            .Where(pair => pair.Value.IsFull(now))
            .Select(pair => pair.Key)
            .ToList();

        foreach (var key in stale)
            devices.Remove(key);
    }
}
