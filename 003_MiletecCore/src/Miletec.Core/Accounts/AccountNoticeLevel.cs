namespace Miletec.Core.Accounts;

/// <summary>How prominent an account notice must be.</summary>
public enum AccountNoticeLevel
{
    /// <summary>Shown, but nothing stops.</summary>
    Warning,

    /// <summary>Needs the operator before the next service.</summary>
    Critical,
}
