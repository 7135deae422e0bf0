namespace Miletec.Core.Remote;

/// <summary>What a network adapter is. The order is the preference when choosing an address.</summary>
public enum AdapterKind
{
    Ethernet,
    Wifi,
    Other,

    /// <summary>A virtual adapter, a VPN among them.</summary>
    Virtual,

    /// <summary>A tunnel; never offered.</summary>
    Tunnel,
}
