namespace Miletec.Core.Accounts;

/// <summary>
/// What a failed secure connection says, once the certificate has been read
/// (3.333).
/// </summary>
/// <remarks>
/// Nothing here opens a connection — it only names what has already failed,
/// from what the failed one was left holding. A certificate the machine does
/// not trust, or one for some other address, reads as interception. A receipt
/// that is gone or not yet valid says the date is wrong; anything else says
/// only that the connection failed.
/// </remarks>
public static class TlsVerdict
{
    /// <summary>
    /// How far off the <c>NotBefore</c>/<c>NotAfter</c> receipt has to be
    /// before this reads as a clock set wrong rather than anything else.
    /// </summary>
    /// <remarks>Wide enough that a receipt dated a little ahead says nothing
    /// about the clock.</remarks>
    public static readonly TimeSpan ClockTolerance = TimeSpan.FromHours(12);

    /// <summary>What to tell the church, given what the connection presented.</summary>
    public static ConnectionFault Read(TlsCertificate? certificate, DateTimeOffset now)
    {
        if (certificate is null)
        {
            return ConnectionFault.SecureConnectionRefused;
        }

        if (certificate.NotBefore - now > ClockTolerance ||
            now - certificate.NotAfter > ClockTolerance)
        {
            return ConnectionFault.ClockWrong;
        }

        return certificate.MatchesHost && certificate.IsTrusted
            ? ConnectionFault.SecureConnectionRefused
            : ConnectionFault.SecureConnectionIntercepted;
    }
}
