using Miletec.Core.Accounts;
using Miletec.Features.Shared.Localization;
using System.Globalization;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// The wording every account surface shares, kept out of views and code-behind.
/// </summary>
/// <remarks>
/// The login page, the account dialog and the project notice reach the same words from different
/// assemblies, so they keep their tables in one place rather than letting three copies drift apart
/// (<c>Localization.md</c>, section 5.5). Everything here is static and reads the UI language per call.
/// </remarks>
public static class AccountWords
{
    /// <summary>
    /// The message for a refused attempt; empty when the refusal needs none of its own.
    /// </summary>
    public static string Refusal(AuthError error) => error switch
    {
        AuthError.None => string.Empty,
        AuthError.BadCredentials => Text.Get("Auth_BadCredentials"),
        AuthError.AccountDisabled => Text.Get("Auth_AccountDisabled"),
        AuthError.EmailNotConfirmed => Text.Get("Auth_EmailNotConfirmed"),
        AuthError.DeviceLimitReached => Text.Format("Auth_DeviceLimit", 2),
        AuthError.Offline => Text.Get("Auth_Offline"),
        AuthError.GraceExpired => Text.Get("Auth_GraceExpired"),
        AuthError.TooManyAttempts => Text.Get("Auth_TooManyAttempts"),
        AuthError.ServiceUnavailable => Text.Get("Auth_ServiceUnavailable"),
        AuthError.NotConfigured => Text.Get("Auth_NotConfigured"),
        AuthError.SessionRejected => Text.Get("Auth_SessionRejected"),
        _ => Text.Get("Auth_Unexpected"),
    };

    /// <summary>
    /// The words for a reachability fault; empty when there is none
    /// (<c>Account.md</c>, section 2.2, failure table).
    /// </summary>
    public static string Fault(ConnectionFault fault) => fault switch
    {
        ConnectionFault.NameNotFound => Text.Get("Fault_NameNotFound"),
        ConnectionFault.NoRoute => Text.Get("Fault_NoRoute"),
        ConnectionFault.SecureConnectionRefused => Text.Get("Fault_SecureRefused"),
        ConnectionFault.SecureConnectionIntercepted => Text.Get("Fault_SecureIntercepted"),
        ConnectionFault.ClockWrong => Text.Get("Fault_ClockWrong"),
        ConnectionFault.ProxyRefused => Text.Get("Fault_ProxyRefused"),
        ConnectionFault.TimedOut => Text.Get("Fault_TimedOut"),
        ConnectionFault.Unknown => Text.Get("Fault_Unknown"),
        _ => string.Empty,
    };

    /// <summary>
    /// When a computer was last in use, in words (<c>Account.md</c>, section 2.2 — "in words, in the
    /// UI language, never as an epoch number"). Under an hour is counted in <em>minutes</em>, under a
    /// day in <em>hours</em>, then in days; anything older is shown as a date
    /// (<c>DeviceSlot.LastSeenAgo</c>).
    /// </summary>
    public static string LastSeen(DeviceSlot slot, DateTimeOffset now)
    {
        // A null slot throws. Each span that LastSeenAgo reports has its own text, and the count
        // is passed only for Minutes, Hours and Days.
        ArgumentNullException.ThrowIfNull(slot);
        // The fallback date is converted to local time first, so the day shown matches this
        // computer's clock. GetCultureInfo by name gives the shared read-only culture for the UI
        // language, not a copy of the current one with its user overrides.
        return slot.LastSeenAgo(now) switch
        {
            (LastSeenSpan.JustNow, _) => Text.Get("Seen_JustNow"),
            (LastSeenSpan.Minutes, var n) => Text.Format("Seen_Minutes", n),
            (LastSeenSpan.AnHour, _) => Text.Get("Seen_AnHour"),
            (LastSeenSpan.Hours, var n) => Text.Format("Seen_Hours", n),
            (LastSeenSpan.Yesterday, _) => Text.Get("Seen_Yesterday"),
            (LastSeenSpan.Days, var n) => Text.Format("Seen_Days", n),
            _ => slot.LastSeenUtc.ToLocalTime().ToString("d MMM yyyy", CultureInfo.GetCultureInfo(CultureInfo.CurrentUICulture.Name)),
        };
    }

    /// <summary>
    /// The project notice's words for one notice (<c>Account.md</c>, section 8.3).
    /// </summary>
    /// <remarks>
    /// Same shape as <see cref="Refusal"/>: each known kind has words of its own, and any other kind
    /// falls back to the notice's own <c>Message</c>.
    /// </remarks>
    public static string Notice(AccountNotice notice)
    {
        // A null notice throws. The version and the days left are formatted into the text only for
        // the kinds that show them.
        ArgumentNullException.ThrowIfNull(notice);
        // An unknown kind shows notice.Message, so a new kind is never blank. Refusal instead
        // falls back to the Auth_Unexpected text.
        return notice.Kind switch
        {
            AccountNoticeKind.Refused => Text.Get("Notice_Refused"),
            AccountNoticeKind.Unsaved => Text.Get("Notice_Unsaved"),
            AccountNoticeKind.Expired => Text.Get("Notice_Expired"),
            AccountNoticeKind.GraceUrgent => Text.Get("Notice_GraceToday"),
            AccountNoticeKind.GraceWarning => Text.Format("Notice_GraceDays", notice.DaysLeft),
            AccountNoticeKind.UpdateAvailable => Text.Format("Notice_UpdateDays", notice.Version, notice.DaysLeft),
            AccountNoticeKind.UpdateEnds => Text.Format("Notice_UpdateToday", notice.Version),
            AccountNoticeKind.UpdateOverdue => Text.Get("Notice_UpdateOverdue"),
            _ => notice.Message,
        };
    }
}
