namespace Miletec.Core.Accounts;

/// <summary>
/// What a sign-in that has just been found marks a recovered session with
/// (3.334.3.1).
/// </summary>
public static class SessionRecovery
{
    /// <summary>
    /// The worst reading across both a refresh and a confirming check — they
    /// feed this one outcome.
    /// </summary>
    /// <remarks>
    /// A refresh that proves a failure only ends the proof when that failure is
    /// <em>proof</em> — the proof was offered and does not hold. A failure that
    /// reached nobody says nothing about the proof, so it reads as inconclusive.
    /// </remarks>
    public static ResumeVerdict Verdict(SignInOutcome outcome)
    {
        ArgumentNullException.ThrowIfNull(outcome);
        if (outcome.Succeeded)
        {
            return ResumeVerdict.Verified;
        }

        return outcome.Error switch
        {
            AuthError.SessionRejected or
            AuthError.AccountDisabled or
            AuthError.EmailNotConfirmed or
            AuthError.BadCredentials or
            AuthError.DeviceLimitReached => ResumeVerdict.Refused,
            AuthError.Offline or
            AuthError.ServiceUnavailable or
            AuthError.TooManyAttempts or
            AuthError.Unexpected or
            AuthError.NotConfigured or
            AuthError.GraceExpired => ResumeVerdict.Inconclusive,
            _ => ResumeVerdict.Inconclusive,
        };
    }
}
