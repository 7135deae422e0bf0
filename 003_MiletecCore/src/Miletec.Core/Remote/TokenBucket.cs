namespace Miletec.Core.Remote;

/// <summary>
/// A single-threaded token bucket used to rate-limit request handling.
/// </summary>
public sealed class TokenBucket
{
    private readonly int capacity;
    private readonly double tokensPerMillisecond;
    private double available;
    private long? lastRefill;

    /// <summary>
    /// Creates a bucket holding <paramref name="capacity"/> tokens, gaining one back every <paramref name="interval"/>.
    /// </summary>
    public TokenBucket(int capacity, TimeSpan interval)
    {
        // At least one token is needed, or Has could never be true.
        ArgumentOutOfRangeException.ThrowIfLessThan(capacity, 1);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(interval, TimeSpan.Zero);

        this.capacity = capacity;
        // E.g. an interval of 500 ms gives 0.002 tokens per millisecond, so 250 ms refills half a
        // token.
        tokensPerMillisecond = 1.0 / interval.TotalMilliseconds;
        // A new bucket starts full.
        available = capacity;
    }

    /// <summary>
    /// Whether a whole token would be available at the given time.
    /// </summary>
    public bool Has(long nowMilliseconds)
    {
        Refill(nowMilliseconds);
        return available >= 1.0;
    }

    /// <summary>
    /// Takes a token that <see cref="Has"/> has just confirmed is there.
    /// </summary>
    public void Spend() => available -= 1.0;

    /// <summary>
    /// Takes a token if one is available, returning whether it was allowed.
    /// </summary>
    public bool TryTake(long nowMilliseconds)
    {
        if (!Has(nowMilliseconds))
        {
            return false;
        }

        Spend();
        return true;
    }

    /// <summary>
    /// Whether the bucket currently holds its full capacity, meaning it is indistinguishable from a fresh one.
    /// </summary>
    public bool IsFull(long nowMilliseconds)
    {
        Refill(nowMilliseconds);
        return available >= capacity;
    }

    private void Refill(long nowMilliseconds)
    {
        // The first reading only sets the clock, and a reading at or before the last one adds
        // nothing.
        if (lastRefill is { } previous && nowMilliseconds > previous)
        {
            // Capped, so idle time never banks more than capacity.
            available = Math.Min(capacity, available + (nowMilliseconds - previous) * tokensPerMillisecond);
        }

        // Never moves back: after readings at 1000 and 900, a reading at 1100 refills for 100 ms,
        // not 200.
        lastRefill = Math.Max(lastRefill ?? nowMilliseconds, nowMilliseconds);
    }
}
