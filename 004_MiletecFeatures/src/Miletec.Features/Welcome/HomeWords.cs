using System.Globalization;

using Miletec.Core.Welcome;

using Text = Miletec.Features.Shared.Localization.Text;

namespace Miletec.Features.Welcome;

/// <summary>
/// The words the home page shows, chosen by where the day stands.
///
/// The thinking is the platform's <see cref="HomeMoment" />; this names
/// their places in the interface's own language, and writes the date and
/// the time as that language reads them. The breakdown of the day lives
/// there, and is tested there.
/// </summary>
public static class HomeWords
{
    /// <summary>The greeting for the moment of <paramref name="local" />.</summary>
    public static string Greeting(DateTimeOffset local) => HomeMoment.PartOf(local) switch
    {
        DayPart.SmallHours => Text.Get("Home_Welcome"),
        DayPart.Morning => Text.Get("Home_Morning"),
        DayPart.Afternoon => Text.Get("Home_Afternoon"),
        _ => Text.Get("Home_Evening"),
    };

    /// <summary>
    /// The date, as the language this page is read in writes it: the
    /// weekday, the day, and the month and year, ready to stand on a page.
    /// </summary>
    public static string DateLine(DateTimeOffset local) => IsEnglish
        ? HomeMoment.DateLine(local)
        : local.ToString("dddd, d MMMM yyyy", Language);

    /// <summary>The time of day, as the language this page is read in writes it.</summary>
    public static string TimeLine(DateTimeOffset local) => IsEnglish
        ? HomeMoment.TimeLine(local)
        : local.ToString("t", Language);

    /// <summary>
    /// Read on every call, so a change of UI culture while the page is open shows on the next
    /// refresh. GetCultureInfo hands back a cached, read-only culture for that name.
    /// </summary>
    private static CultureInfo Language => CultureInfo.GetCultureInfo(CultureInfo.CurrentUICulture.Name);

    /// <summary>
    /// Any English culture, whatever its region, goes to the platform's own wording; every other
    /// language is formatted through Language with the patterns above.
    /// </summary>
    private static bool IsEnglish =>
        string.Equals(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "en", StringComparison.Ordinal);
}
