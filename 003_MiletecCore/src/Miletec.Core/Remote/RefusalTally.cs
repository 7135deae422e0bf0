namespace Miletec.Core.Remote;

/// <summary>
/// Counts what <see cref="PairingThrottle"/> is refusing, and says when a
/// line about it is due - at most once an <see cref="Interval"/> - so the log
/// can report the refusals without writing one line for each.
/// </summary>
/// <remarks>
/// The count is taken and zeroed under the same lock the clock is compared
/// under - two refusals crossing the interval together are one reading, not
/// two.
/// </remarks>
public sealed class RefusalTally
{
    public static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);

    private readonly Lock guard = new();

    private long? lastLine;
    private int count;

    /// <summary>
    /// Counts one refusal, and says whether the interval has passed - and if it
    /// has, what number of them to say it about, taken and zeroed in the same
    /// breath. The clock is passed rather than read.
    /// </summary>
    /// <param name="nowMilliseconds">The current time, in milliseconds.</param>
    /// <param name="count">The refusals counted since the last line, when a line is due.</param>
    public bool Count(long nowMilliseconds, out int count)
    {
        lock (guard)
        {
            this.count++;

            if (lastLine is { } last && nowMilliseconds - last < Interval.TotalMilliseconds)
            {
                count = 0;
                return false;
            }

            count = this.count;
            this.count = 0;
            lastLine = nowMilliseconds;
            return true;
        }
    }
}
