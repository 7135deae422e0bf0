namespace Miletec.Core.Accounts;

using Miletec.Core.Primitives;

/// <summary>One message the account needs shown, and how prominent it needs to be.</summary>
/// <remarks>
/// The words are decided once, in <see cref="For"/>, rather than at each place that shows them,
/// so the sign-in screen and the main window can never say two different things about the same
/// moment.
/// </remarks>
public sealed record AccountNotice(AccountNoticeLevel Level, string Message)
{
    public const string RefusedMessage =
        "This account is no longer accepted. Nothing on screen has been interrupted, but Miletec "
        + "will ask for a sign-in the next time it is opened. Get in touch with Miletec support "
        + "before your next service.";

    public const string ExpiredMessage =
        "Miletec has not been able to check this account in over a month. Nothing on screen has "
        + "been interrupted, but it will ask you to sign in the next time it is opened. Connect "
        + "this computer to the internet before your next service.";

    public const string UnsavedMessage =
        "Miletec could not save this sign-in on this computer, so it will ask for it again the "
        + "next time it opens. Check that antivirus is not blocking Miletec and that the disk is not full.";

    /// <summary>The window inside which the warning turns urgent.</summary>
    public static readonly TimeSpan Urgent = TimeSpan.FromDays(1);

    /// <summary>What is being shown, so the sign-in screen and the main window cannot disagree.</summary>
    public AccountNoticeKind Kind { get; init; }

    /// <summary>Whole days of grace left, rounded up, for a grace warning.</summary>
    public int DaysLeft { get; init; }

    /// <summary>A version tag for the notice; empty unless set.</summary>
    public string Version { get; init; } = string.Empty;

    /// <summary>
    /// The notice for the current moment, or <c>null</c> when there is nothing the operator
    /// needs told.
    /// </summary>
    /// <remarks>
    /// Refused and Unsaved are not decided from the clock. Everything else is decided from the
    /// grace rules the session itself uses. Passing <c>default</c> for the furthest-seen moment
    /// leaves it out of the decision.
    /// </remarks>
    public static AccountNotice? For(
        bool refusedWhileRunning,
        bool sessionUnsaved,
        DateTimeOffset lastVerifiedUtc,
        DateTimeOffset now,
        DateTimeOffset furthestSeenUtc = default)
    {
        if (refusedWhileRunning)
        {
            return new AccountNotice(AccountNoticeLevel.Critical, RefusedMessage)
                { Kind = AccountNoticeKind.Refused };
        }

        if (sessionUnsaved)
        {
            return new AccountNotice(AccountNoticeLevel.Critical, UnsavedMessage)
                { Kind = AccountNoticeKind.Unsaved };
        }

        if (!SessionGrace.IsWithinGrace(lastVerifiedUtc, now, furthestSeenUtc))
        {
            return new AccountNotice(AccountNoticeLevel.Critical, ExpiredMessage)
                { Kind = AccountNoticeKind.Expired };
        }

        string? warning = SessionGrace.Warning(lastVerifiedUtc, now, furthestSeenUtc);
        if (warning is null)
        {
            return null;
        }

        TimeSpan remaining = SessionGrace.Remaining(lastVerifiedUtc, now, furthestSeenUtc);
        int daysLeft = (int)Math.Ceiling(remaining.TotalDays);

        return new AccountNotice(
            remaining <= Urgent ? AccountNoticeLevel.Critical : AccountNoticeLevel.Warning,
            warning)
        {
            Kind = daysLeft <= 1 ? AccountNoticeKind.GraceUrgent : AccountNoticeKind.GraceWarning,
            DaysLeft = daysLeft,
        };
    }
}
