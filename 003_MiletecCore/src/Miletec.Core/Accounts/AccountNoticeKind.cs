namespace Miletec.Core.Accounts;

/// <summary>What an account notice is about.</summary>
public enum AccountNoticeKind
{
    /// <summary>The service refused the account while the program ran.</summary>
    Refused,

    /// <summary>The sign-in could not be saved on this computer.</summary>
    Unsaved,

    /// <summary>The offline grace has run out.</summary>
    Expired,

    /// <summary>The offline grace ends within a day.</summary>
    GraceUrgent,

    /// <summary>The offline grace is running down.</summary>
    GraceWarning,

    /// <summary>The required update is overdue.</summary>
    UpdateOverdue,

    /// <summary>The time left to update ends today.</summary>
    UpdateEnds,

    /// <summary>An update is published and days are left to install it.</summary>
    UpdateAvailable,
}
