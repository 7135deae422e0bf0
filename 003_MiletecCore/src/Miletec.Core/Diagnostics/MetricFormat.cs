using System.Globalization;

namespace Miletec.Core.Diagnostics;

/// <summary>
/// How a live machine reading is shown: a fixed printable placeholder while a reader has not
/// delivered its first value, rounded and clamped percentages beside a 0..1 level for a bar to
/// draw, one shared calm/busy/strained mapping that colors a bar and its reading the same way, and
/// whole gigabytes of memory.
/// </summary>
/// <remarks>
/// Readings are doubles so the CPU can carry the fraction its delta math produced, but a bar
/// wants its width as 0..1 and a reader occasionally mis-scales one; both are clamped so a bad
/// value never draws past the track or prints "153%". The load thresholds live only here, so the
/// two bars cannot drift apart: 70% starts busy, 90% starts strained.
/// </remarks>
public static class MetricFormat
{
    /// <summary>The printable dash a metric shows before its first reading.</summary>
    public const string Unavailable = "--";

    /// <summary>The load from which a reading counts as busy.</summary>
    public const double BusyFrom = 70;

    /// <summary>The load from which a reading counts as strained.</summary>
    public const double StrainedFrom = 90;

    /// <summary>
    /// The culture-invariant whole-percent text for a reading, rounded to nearest (away from zero) and
    /// clamped to 0..100, or the unavailable placeholder while there is no reading to show.
    /// </summary>
    public static string Percent(double? value)
    {
        // Infinity would clamp to 100 and NaN passes Math.Clamp unchanged, so both show the
        // placeholder instead.
        if (value is not { } reading || double.IsNaN(reading) || double.IsInfinity(reading))
        {
            return Unavailable;
        }

        // Clamping before rounding turns 153 into "100%" and -3 into "0%".
        double clamped = Math.Clamp(reading, 0, 100);

        // Midpoints round up: 72.5 prints "73%", where the default banker's rounding would print
        // "72%".
        return string.Create(CultureInfo.InvariantCulture, $"{Math.Round(clamped, MidpointRounding.AwayFromZero)}%");
    }

    /// <summary>The 0..1 bar level for a reading, clamped, or 0 before one has arrived.</summary>
    public static double Level(double? value)
    {
        if (value is not { } reading || !double.IsFinite(reading))
        {
            return 0;
        }

        // Readings are on a 0..100 scale, so 45 gives 0.45.
        return Math.Clamp(reading / 100, 0, 1);
    }

    /// <summary>The calm/busy/strained mapping the CPU and Memory bars share, so the two colors cannot disagree at the same reading.</summary>
    public static MetricLoad Load(double? value)
    {
        if (value is not { } reading)
        {
            return MetricLoad.Unknown;
        }

        MetricLoad load;

        // Thresholds are checked on the unrounded reading, so 89.6 prints "90%" yet is Busy.
        // Exactly 90 is Strained, exactly 70 is Busy, and negatives are Calm.
        if (!double.IsFinite(reading))
        {
            load = MetricLoad.Unknown;
        }
        else if (reading >= StrainedFrom)
        {
            load = MetricLoad.Strained;
        }
        else if (reading >= BusyFrom)
        {
            load = MetricLoad.Busy;
        }
        else
        {
            load = MetricLoad.Calm;
        }

        return load;
    }

    /// <summary>Whole gigabytes of memory ("14 GB"), culture-invariant.</summary>
    public static string Gigabytes(ulong bytes)
    {
        // These are binary gigabytes, and 1024³ fits in an int. F0 rounds, so 15,000,000,000 bytes
        // (about 13.97) prints "14 GB".
        return string.Create(CultureInfo.InvariantCulture, $"{bytes / (double)(1024 * 1024 * 1024):F0} GB");
    }

    /// <summary>The used/total memory detail line a Memory surface shows beside its bar, or the unavailable placeholder before the first reading.</summary>
    public static string MemoryDetail(ulong usedBytes, ulong totalBytes)
    {
        // A zero total stands for no reading, and the used value is not checked against it.
        return totalBytes is 0 ? Unavailable : Gigabytes(usedBytes) + " / " + Gigabytes(totalBytes);
    }
}
