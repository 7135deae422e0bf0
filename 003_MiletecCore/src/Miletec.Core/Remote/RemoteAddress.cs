using System.Globalization;

namespace Miletec.Core.Remote;

/// <summary>
///     Which address the service answers on, and who counts as a client on it.
/// </summary>
/// <remarks>
///     Both decisions are about RFC 1918, plus the link-local range. ULA and CGNAT are
///     refused even though they are "private" addresses: a ULA appears
///     on every host running IPv6, and CGNAT is shared wholesale between providers.
/// </remarks>
public static partial class RemoteAddress {
    /// <summary>Where it tries first, and stops being preferred only if that fails.</summary>
    public const int PreferredPort = 7373;

    /// <summary>Where it tries after that, before refusing to start at all.</summary>
    public const int PortAttempts = 10;

    /// <summary>Nothing below this is offered — it is the system's door.</summary>
    public const int MinPort = 1024;

    /// <summary>The top of the port range.</summary>
    public const int MaxPort = 65535;

    /// <summary>
    ///     Whether an address is a home or office LAN — the only thing the endpoint
    ///     accepts, whatever it is bound to.
    /// </summary>
    public static bool IsLocalNetwork(string? address) {
        // Anything that is not a dotted quad, including every IPv6 address and host name, fails
        // here and counts as not local. Only the first two parts matter, because every range below
        // is /8, /12 or /16.
        if (!TryParse(address, out var a, out var b, out _, out _)) return false;

        return a switch {
            10 => true,                      // 10.0.0.0/8
            172 => b is >= 16 and <= 31,     // 172.16.0.0/12
            192 => b == 168,                 // 192.168.0.0/16
            169 => b == 254,                 // 169.254.0.0/16
            _ => false
        };
    }

    /// <summary>Whether a port number is one this service may be told to use.</summary>
    public static bool IsPort(int port) => port is >= MinPort and <= MaxPort;

    /// <summary>Where the device goes: always http.</summary>
    public static string Origin(string address, int port)
        => string.Create(CultureInfo.InvariantCulture, $"http://{address}:{port}");

    /// <summary>The address a device opens, trailing slash and all.</summary>
    public static string Url(string address, int port)
        => Origin(address, port) + "\x2F";
}
