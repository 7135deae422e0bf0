namespace Miletec.Core.Diagnostics;

/// <summary>Turns two sums of the system's idle, kernel, and user time into the percentage doing real work.</summary>
/// <remarks>
/// Untimed readings can step backwards between two timer samples on virtualized or resumed
/// systems, so every delta goes through unsigned subtraction and a backwards step counts as
/// no time at all rather than a negative.
/// </remarks>
public static class CpuUsageCalculator
{
    /// <summary>
    /// The percentage of the interval between two readings the machine spent doing work, from
    /// 0 through 100, or 0 when there is nothing to measure.
    /// </summary>
    /// <param name="previous">The reading this interval begins at.</param>
    public static double Between(CpuTimeSample previous, CpuTimeSample current)
    {
        ulong elapsedIdle = Elapsed(previous.IdleTicks, current.IdleTicks);

        // Kernel time counts the idle ticks too, so working time is kernel minus idle,
        // plus user; both sums shrink together and neither can exceed the total.
        ulong elapsedTotal = Elapsed(previous.KernelTicks, current.KernelTicks)
            + Elapsed(previous.UserTicks, current.UserTicks);

        // With no elapsed time the division below would give NaN, so two identical readings read
        // as 0.
        if (elapsedTotal is 0)
        {
            return 0;
        }

        // Idle can outrun the total when counters step unevenly, and unsigned subtraction would
        // wrap, so that interval counts as no work.
        double working = elapsedTotal > elapsedIdle ? elapsedTotal - elapsedIdle : 0;

        // Example: kernel +800 (idle +250 inside it) and user +200 give 1000 total and 750
        // working, so 75%.
        return Math.Clamp(working / elapsedTotal * 100, 0, 100);
    }

    private static ulong Elapsed(ulong previous, ulong current)
    {
        // A backwards or unchanged counter gives 0 instead of wrapping to a huge unsigned delta.
        return current > previous ? current - previous : 0;
    }
}
