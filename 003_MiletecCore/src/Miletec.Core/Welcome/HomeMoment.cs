namespace Miletec.Core.Welcome;

/// <summary>
/// How Miletec greets you, and the available-at-the-door notes Home shows - pure, so the welcome is
/// decided the same way every time rather than by whoever wrote the screen. Local clock
/// throughout, none of the stored times.
/// </summary>
public static class HomeMoment
{
    /// <summary>
    /// The hour is read from the offset's own clock and never converted: 04:59 is small hours,
    /// 05:00 morning, 17:00 evening.
    /// </summary>
    public static string Greeting(DateTimeOffset local) => PartOf(local) switch
    {
        DayPart.SmallHours => ka.lg.I(),
        DayPart.Morning => ka.lg.i(),
        DayPart.Afternoon => ka.lg.J(),

        // Evening, and the late hours between sunset and midnight - "good night" is said when you
        // leave, not when the room opens.
        _ => ka.lg.j(),
    };

    /// <summary>
    /// The part of the day the hour falls in. 5:00 to 11:59 is morning, noon to 16:59 is the
    /// afternoon, 17:00 to midnight is evening, and midnight to 4:59 are the small hours.
    /// Split out so a test pins the boundaries without going via a clock.
    /// </summary>
    public static DayPart PartOf(DateTimeOffset local) => local.Hour switch
    {
        >= 5 and < 12 => DayPart.Morning,
        >= 12 and < 17 => DayPart.Afternoon,
        < 5 => DayPart.SmallHours,
        _ => DayPart.Evening,
    };

    /// <summary>Today's date, so the room carries the date it opened at.</summary>
    public static string DateLine(DateTimeOffset local) => local.ToString(ka.lg.K(), System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The local time, to the minute - never the raw ticks and never the zone arithmetic had already resolved,
    /// the same rule Home's safety line holds to.
    /// </summary>
    public static string TimeLine(DateTimeOffset local) => local.ToString(ka.lg.k(), System.Globalization.CultureInfo.InvariantCulture);
}
