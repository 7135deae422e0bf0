using Miletec.Core.Primitives;

namespace Miletec.Core.Remote;

/// <summary>The facts about one adapter that ranking runs on.</summary>
/// <remarks>
///     Addresses are text rather than <c>IPAddress</c>: whether one is on a local network
///     is decided by <see cref="RemoteAddress.IsLocalNetwork" />.
/// </remarks>
public sealed record NetworkAdapter(
    AdapterKind Kind,
    bool HasGateway,
    NetworkTrust Trust,
    IReadOnlyList<string> Addresses
);

/// <summary>Which address a network is reachable at from the devices on it.</summary>
public static class RemoteNetwork {
    /// <summary>The names that make an adapter count as virtual.</summary>
    private static readonly string[] VpnMarkers = ["WireGuard", "OpenVPN", "Tailscale", "ZeroTier"];

    /// <summary>Names of VPN adapters.</summary>
    private static readonly string[] Vpns = [
        "VPN",
        "WAN Miniport",
        "TAP-Windows",
        "tun_ovpn",
        "OpenVPN Data Channel Offload",
        "WireGuard",
        "TunnelBear",
        "NordLynx",
        "Mullvad",
        "Windscribe"
    ];

    /// <summary>VPN markers and the virtual-machine and tunnel adapters, in one array so containment is one loop.</summary>
    private static readonly string[] BlockedMarkers = [
        .. Vpns,
        "Hyper-V Virtual Ethernet",
        "/sys/kernel/config/usb_gadget",
        "Default Switch",
        "vEthernet",
        "VMware Virtual Ethernet",
        "VirtualBox Host-Only",
        "Parallels Virtual Ethernet",
        "QEMU Virtual Ethernet",
        "TAP-Windows Adapter",
        "Wintun",
        "wireguard-go Tunnel"
    ];

    /// <summary>Nothing offers itself, so the service binds nowhere and the banner says so.</summary>
    public static readonly Error NoNetwork = new("NoNetwork", "There is no network for a device to be on.");

    /// <summary>Local-network addresses exist, but none of them is on a network marked private.</summary>
    public static readonly Error NotPrivate = new("NotPrivate",
        "No network is connected that a device could be on — only a local-network one.");

    /// <summary>
    ///     What an interface really is, from what the platform reported and what it is called.
    /// </summary>
    /// <remarks>
    ///     The name can only raise what was reported, because a relabelled tun is still a tunnel.
    /// </remarks>
    public static AdapterKind KindOf(AdapterKind reported, string? description) {
        // Tunnel is tested before Virtual, so a name in both lists such as "WireGuard" ends up as
        // Tunnel. Matching is a case-insensitive substring, so any description containing "VPN"
        // counts.
        if (reported == AdapterKind.Tunnel || Marked(description, BlockedMarkers))
            return AdapterKind.Tunnel;
        if (reported == AdapterKind.Virtual || Marked(description, VpnMarkers))
            return AdapterKind.Virtual;

        // The name never lowers a report: a Virtual or Tunnel adapter with a plain name keeps its
        // kind.
        return reported;
    }

    /// <summary>
    ///     Which address a device is offered, or why there is not one.
    /// </summary>
    public static Result<string> Choose(IEnumerable<NetworkAdapter> adapters) {
        ArgumentNullException.ThrowIfNull(adapters);

        var candidates = new List<(NetworkAdapter Adapter, string Address)>();

        foreach (var adapter in adapters) {
            // Tunnels are never offered. Virtual adapters are offered only when they have a
            // gateway.
            if (adapter.Kind == AdapterKind.Tunnel) continue;
            if (adapter.Kind == AdapterKind.Virtual && !adapter.HasGateway) continue;

            // Only IPv4 addresses in the local ranges become candidates, and one adapter can give
            // several.
            foreach (var address in adapter.Addresses)
                if (RemoteAddress.IsLocalNetwork(address))
                    candidates.Add((adapter, address));
        }

        // NoNetwork means no local address at all. Trust is not looked at until after this, so
        // addresses that exist but are not private give NotPrivate below.
        if (candidates.Count == 0)
            return Result<string>.Failure(NoNetwork);

        // Nothing will say *which* of the survivors is the intended LAN adapter:
        // a gateway wins first, then the kind of adapter, and
        // link-local addresses come last.
        var chosen = candidates
                     .Where(candidate => candidate.Adapter.Trust == NetworkTrust.Private)
                     .OrderBy(candidate => candidate.Adapter.HasGateway ? 0 : 1)
                     .ThenBy(candidate => (int)candidate.Adapter.Kind)
                     .ThenBy(candidate => candidate.Address.StartsWith("169.254.", StringComparison.Ordinal)
                         ? 1
                         : 0)
                     .Select(candidate => candidate.Address)
                     .FirstOrDefault();

        // A null here means every candidate was on a network not marked Private. OrderBy is
        // stable, so ties after all three keys keep the order the adapters and their addresses
        // came in.
        return chosen != null
            ? Result<string>.Success(chosen)
            : Result<string>.Failure(NotPrivate);
    }

    private static bool Marked(string? description, string[] markers) {
        // A null or empty description is never marked, so KindOf returns what was reported.
        if (string.IsNullOrEmpty(description)) return false;

        foreach (var marker in markers)
            if (description.Contains(marker, StringComparison.OrdinalIgnoreCase))
                return true;

        return false;
    }
}
