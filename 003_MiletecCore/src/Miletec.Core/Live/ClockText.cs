using System.Globalization;

namespace Miletec.Core.Live;

/// <summary>
/// How a clock instant is rendered — one function, so the operator preview and the
/// native output can never display two forms of the same second.
/// </summary>
public static class ClockText
{
    /// <summary>24-hour local time, this one second.</summary>
    /// <remarks>
    /// Re-evaluated by whichever surface is showing it on every tick — never instanced,
    /// so a stopped output shows no stale second.
    /// </remarks>
    public static string For(DateTimeOffset utcNow) => For(utcNow, TimeZoneInfo.Local);

    /// <summary>24-hour time of the given zone — the seam the test reaches without
    /// touching the machine.</summary>
    public static string For(DateTimeOffset utcNow, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);

        return TimeZoneInfo.ConvertTime(utcNow, zone).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
