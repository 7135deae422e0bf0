/*
 * Checks that the home page's greeting and time line follow CultureInfo.CurrentUICulture, by
 * formatting one fixed afternoon instant under two interface cultures.
 */
using System.Globalization;
using Miletec.Features.Welcome;

namespace Miletec.Tests.Features;

/// <summary>The home page's greeting and clock, in the interface's language.</summary>
public sealed class HomePageTests
{
    [Fact]
    public void The_home_page_greets_by_the_part_of_the_day_and_writes_the_time_as_its_language_does()
    {
        // 15:05 at offset zero falls in the afternoon; en-US writes it with a 12-hour clock as
        // 3:05 PM, while fr writes 15:05.
        var afternoon = new DateTimeOffset(2026, 12, 13, 15, 5, 0, TimeSpan.Zero);
        // CurrentUICulture belongs to the running thread, so the finally block puts it back, even
        // when an assertion fails.
        var before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal(("Good afternoon", "3:05 PM"), (HomeWords.Greeting(afternoon), HomeWords.TimeLine(afternoon)));

            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr");
            Assert.Equal(("Bon après-midi", "15:05"), (HomeWords.Greeting(afternoon), HomeWords.TimeLine(afternoon)));
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }
}
