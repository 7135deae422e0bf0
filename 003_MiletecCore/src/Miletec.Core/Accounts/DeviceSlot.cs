using System.Globalization;
using Miletec.Core.Settings;

namespace Miletec.Core.Accounts;

/// <summary>
/// One machine an account's stay of execution has been held for (3.336).
/// </summary>
/// <remarks>
/// <para>
/// Evidence, not a clock. The service holds onto these — they pile up, and the
/// church must be able to see them and tidy them.
/// </para>
/// <para>
/// Whether a slot is old or fresh has no bearing on the limit. An old one is
/// left for the church to take: <see cref="IsStale"/> only marks those the
/// list draws to their eye.
/// </para>
/// </remarks>
public sealed record DeviceSlot(
    string Id,
    string Label,
    DateTimeOffset LastSeenUtc,
    bool IsThisMachine = false)
{
    /// <summary>
    /// Two machines, not one: a church laptop and the desktop it plugs into are
    /// two places one service plays from.
    /// </summary>
    public const int MaxPerAccount = 2;

    /// <summary>The most slots a list shows (3.336.5).</summary>
    public const int MaxListed = 16;

    /// <summary>The longest a machine id may be (3.336.6).</summary>
    public const int MaxIdLength = 128;

    /// <summary>A slot untouched this long shows as stale — the church tidies the pile, not Miletec.</summary>
    public static readonly TimeSpan StaleAfter = TimeSpan.FromDays(45);

    /// <summary>Shorten a label to what a list can show.</summary>
    /// <remarks>The trimming itself lives in <see cref="ChurchValidation.ShownName"/>.</remarks>
    public static string ShownLabel(string label) => ChurchValidation.ShownName(label);

    /// <summary>Whether nothing has signed in from this machine for a while.</summary>
    public bool IsStale(DateTimeOffset now) => now - LastSeenUtc > StaleAfter;

    /// <summary>
    /// When this machine was here, as a church would say it — <c>10 min ago</c>,
    /// <c>3 h ago</c>, <c>yesterday</c>, <c>8 days ago</c>, or a date once that
    /// stops being useful. For the list, the log, and the logout line
    /// (3.336.2).
    /// </summary>
    public string LastSeenLabel(DateTimeOffset now)
    {
        var (span, amount) = LastSeenAgo(now);
        return span switch
        {
            LastSeenSpan.JustNow => "just now",
            LastSeenSpan.Minutes => $"{amount} min ago",
            LastSeenSpan.AnHour => "an hour ago",
            LastSeenSpan.Hours => $"{amount} h ago",
            LastSeenSpan.Yesterday => "yesterday",
            LastSeenSpan.Days => $"{amount} days ago",
            _ => LastSeenUtc.ToLocalTime().ToString("d MMM yyyy", CultureInfo.CurrentCulture),
        };
    }

    /// <summary>
    /// When this machine was here, and in which <see cref="LastSeenSpan"/> — the
    /// whole-number amount where the span names one (3.336.2, 3.336.3).
    /// </summary>
    public (LastSeenSpan Span, int Amount) LastSeenAgo(DateTimeOffset now)
    {
        TimeSpan span = now - LastSeenUtc;
        if (span < TimeSpan.Zero)
        {
            return (LastSeenSpan.JustNow, 0);
        }

        return span.TotalMinutes < 2
                ? (LastSeenSpan.JustNow, 0)
                : span.TotalMinutes < 60
                    ? (LastSeenSpan.Minutes, (int)span.TotalMinutes)
                    : span.TotalHours < 2
                    ? (LastSeenSpan.AnHour, 0)
                    : span.TotalHours < 24
                        ? (LastSeenSpan.Hours, (int)span.TotalHours)
                        : span.TotalDays < 2
                        ? (LastSeenSpan.Yesterday, 0)
                        : span.TotalDays < 30
                            ? (LastSeenSpan.Days, (int)span.TotalDays)
                            : (LastSeenSpan.Date, 0);
    }
}
