namespace Miletec.Core.Diagnostics;

/// <summary>
/// Keeps each failure a complete report just once for a minute, counting the repeats, so an
/// error that happens once a second cannot fill the reports with copies of itself. The first
/// occurrence is always written in full.
/// </summary>
/// <remarks>
/// The tally is synchronized, so one instance may be called from anywhere.
/// </remarks>
public sealed class FailureTally
{
    /// <summary>How long a failure counts as the same one; a recurrence after this writes in full.</summary>
    public static readonly TimeSpan Window = TimeSpan.FromMinutes(1);

    /// <summary>How many distinct failures are counted at once; past this the least recent falls out, so a flood of distinct ones cannot grow the table.</summary>
    public const int MaxFollowed = 64;

    /// <summary>What one occurrence wrote: a complete report, or a count of this failure happening again.</summary>
    public enum Entry
    {
        /// <summary>Write the full report.</summary>
        Full,

        /// <summary>The first repeat inside the window; say the failure is repeating.</summary>
        Repeating,

        /// <summary>A repeat already announced; write nothing.</summary>
        Counted,
    }

    private readonly Dictionary<string, Tally> tallies = new(StringComparer.Ordinal);
    private readonly System.Threading.Lock gate = new();

    /// <summary>
    /// What an occurrence of the failure with this key at this time should do, recording
    /// the occurrence either way.
    /// </summary>
    /// <param name="key">What distinguishes one failure from the next; see <see cref="KeyOf"/>.</param>
    /// <param name="nowMilliseconds">A monotonic reading of now in milliseconds.</param>
    /// <param name="countedSince">When a failure seen before is written in full again, how many of its occurrences were left out since its last full report; otherwise 0.</param>
    public Entry Record(string key, long nowMilliseconds, out int countedSince)
    {
        ArgumentNullException.ThrowIfNull(key);

        // The lock covers lookup, update and eviction together, so two threads cannot both treat a
        // key as new.
        using var scope = gate.EnterScope();

        countedSince = 0;

        // A repeat inside the window is counted; one stamped before the last write is written in full.
        if (tallies.TryGetValue(key, out Tally? tally)
            && nowMilliseconds - tally.WrittenAt < (long)Window.TotalMilliseconds
            && nowMilliseconds >= tally.WrittenAt)
        {
            // Saturating keeps a long flood from wrapping the count negative and handing back a
            // negative countedSince.
            tally.Counted = tally.Counted is int.MaxValue ? int.MaxValue : tally.Counted + 1;

            // Only the first repeat after a full write has Counted at 1, so Repeating comes back
            // once per window.
            return tally.Counted is 1 ? Entry.Repeating : Entry.Counted;
        }

        if (tally is not null)
        {
            // Example: written at 0 with five repeats, then seen at 60000. The window has closed,
            // so the result is Full with countedSince 5.
            countedSince = tally.Counted;
        }
        else if (tallies.Count >= MaxFollowed)
        {
            // Eviction runs only for a new key at the limit. It drops the smallest WrittenAt,
            // which repeats never move, so a failure still repeating can be dropped and its count
            // lost.
            string oldest = tallies.MinBy(entry => entry.Value.WrittenAt).Key;
            tallies.Remove(oldest);
        }

        // A new Tally restarts the window and zeroes the count.
        tallies[key] = new Tally(nowMilliseconds);

        return Entry.Full;
    }

    /// <summary>A failure's identity: the type and, when one was thrown from a known member, where.</summary>
    /// <remarks>
    /// The exception's message is deliberately not part of it: keying on a message would let a
    /// parameter that changes on every occurrence defeat the tally.
    /// </remarks>
    public static string KeyOf(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // The innermost exception is keyed, so the same cause under different wrappers shares one
        // tally.
        Exception cause = exception.GetBaseException();

        // TargetSite is null for an exception that was never thrown. A null DeclaringType leaves
        // the origin starting with the dot.
        string? origin = cause.TargetSite is { } member
            ? member.DeclaringType?.FullName + '.' + member.Name
            : null;

        return cause.GetType().FullName + '@' + (origin ?? "(unknown)");
    }

    /// <summary>
    /// This is a class rather than a struct, so changing Counted on the instance from TryGetValue
    /// updates the stored entry.
    /// </summary>
    private sealed class Tally(long writtenAt)
    {
        /// <summary>When the last report for this failure was written, the point counts accrue from.</summary>
        public long WrittenAt { get; } = writtenAt;

        /// <summary>How many occurrences were left out since that report.</summary>
        public int Counted { get; set; }
    }
}
