namespace Miletec.Core.Accounts;

/// <summary>What a re-check at start-up said about the saved session.</summary>
public enum ResumeVerdict
{
    /// <summary>The service confirmed it.</summary>
    Verified,

    /// <summary>The service refused it; sign in again.</summary>
    Refused,

    /// <summary>No answer either way; the grace rules decide.</summary>
    Inconclusive,
}
