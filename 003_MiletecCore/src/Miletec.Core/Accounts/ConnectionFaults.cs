namespace Miletec.Core.Accounts;

/// <summary>
/// The wording for each <see cref="ConnectionFault"/> — one place, so every
/// surface says the same thing (3.333).
/// </summary>
public static class ConnectionFaults
{
    /// <summary>
    /// The plain-words reason for a failure to reach the service, as the
    /// detail line on the church page. A fault with no wording of its own
    /// answers with an empty string.
    /// </summary>
    public static string Describe(ConnectionFault fault) => fault switch
    {
        ConnectionFault.NameNotFound =>
            "Could not look up the address Miletec listens at. The computer may be offline, or names may not be resolving — check the network, then try again.",
        ConnectionFault.NoRoute =>
            "Could not reach the computer Miletec listens at. Check the network connection, and any proxy or firewall setting besides.",
        ConnectionFault.SecureConnectionRefused =>
            "Could not open a secure connection. Something may inspect the traffic — a proxy or an antivirus checker — or the clock may be wrong. Fix the clock, or ask the church's IT about any inspection, and try again.",
        ConnectionFault.SecureConnectionIntercepted =>
            "Could not open a secure connection. Something inspects this computer's traffic — a proxy or an antivirus checker — and offers its own receipt in place of the one Miletec checks. Ask the church's IT about it, then try again.",
        ConnectionFault.ClockWrong =>
            "Could not open a secure connection, because this computer's clock is wrong. Set it to the correct time, then try again.",
        ConnectionFault.ProxyRefused =>
            "Reached the network, but the proxy would not carry the connection. Check the proxy setting.",
        ConnectionFault.TimedOut =>
            "The service did not answer in time. Check the network, then try again.",
        ConnectionFault.Unknown =>
            "Could not reach the service, and did not learn why.",
        _ => string.Empty,
    };

    /// <summary>An ASCII token the server can print after its own reading.</summary>
    public static string Code(ConnectionFault fault) => fault.ToString();
}
