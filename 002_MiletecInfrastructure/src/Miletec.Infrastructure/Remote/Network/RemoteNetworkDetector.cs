/*
 * Builds the list of usable network adapters and hands it to RemoteNetwork.Choose. Each adapter
 * carries its kind, whether it has an IPv4 gateway, its trust and its IPv4 addresses. Trust is
 * read first through COM into a map keyed by interface GUID. Each NetworkInterface.Id is then
 * parsed as a GUID and looked up in that map, and an adapter the map lacks gets
 * NetworkTrust.Unknown. Every COM object the reader obtains is released in a finally block, and
 * any failure while reading leaves the map empty.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;

namespace Miletec.Infrastructure;

/// <summary>
/// Reads the machine's network interfaces and assigns each a <see
/// cref="NetworkTrust"/> taken from Windows' Network List Manager. Classification and
/// the choice stay in <see cref="RemoteNetwork"/>; this is the Windows I/O around it.
/// Adapters come from <see cref="NetworkInterface.GetAllNetworkInterfaces"/>. Only
/// adapters that are up and are not loopback are used. Each trust is looked up by
/// adapter GUID.
/// </summary>
internal static partial class NetworkAdapters
{
    /// <summary>The network to use for Remote, as chosen by <see cref="RemoteNetwork.Choose"/>.</summary>
    public static Result<string> ChooseAdapter() => RemoteNetwork.Choose(GetUpAdapters());

    /// <summary>Every usable adapter with its (possibly defaulted) trust.</summary>
    internal static IReadOnlyList<NetworkAdapter> GetUpAdapters()
    {
        // The map is loaded once, before the loop, so each adapter costs one dictionary lookup
        // instead of COM calls; an empty map makes every adapter Unknown.
        Dictionary<Guid, NetworkTrust> trusts = TrustTable.LoadTrustMap();
        List<NetworkAdapter> adapters = [];
        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            // Adapters that are down or loopback are dropped here and never reach Choose or the
            // trust lookup.
            if (nic.OperationalStatus != OperationalStatus.Up
                || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                continue;
            }

            // This raw kind and the adapter description both go to RemoteNetwork.KindOf, which
            // produces the kind stored on the adapter.
            AdapterKind kind = nic.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => AdapterKind.Wifi,
                NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet => AdapterKind.Ethernet,
                // PPP/Tunnel are VPN / tun adapters (Wintun, WireGuard, OpenVPN, Tailscale).
                NetworkInterfaceType.Ppp or NetworkInterfaceType.Tunnel => AdapterKind.Tunnel,
                _ => AdapterKind.Other
            };

            IPInterfaceProperties props = nic.GetIPProperties();
            List<string> ipv4 = [];
            // Only IPv4 addresses are kept; an adapter with none is still added, with an empty
            // list.
            foreach (UnicastIPAddressInformation address in props.UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipv4.Add(address.Address.ToString());
                }
            }

            bool gateway = props.GatewayAddresses.Any(g =>
                g.Address.AddressFamily == AddressFamily.InterNetwork
                && !g.Address.Equals(System.Net.IPAddress.Any));

            // If Id does not parse as a GUID or has no entry in the map, the trust is Unknown
            // rather than a failure.
            NetworkTrust trust = Guid.TryParse(nic.Id, out Guid id) && trusts.TryGetValue(id, out NetworkTrust known)
                ? known
                : NetworkTrust.Unknown;

            adapters.Add(new NetworkAdapter(RemoteNetwork.KindOf(kind, nic.Description), gateway, trust, ipv4));
        }

        return adapters;
    }

    /// <summary>
    /// The trust recorded in Windows' Network List Manager (the table behind the
    /// Public/Private network setting), keyed by adapter GUID.
    /// </summary>
    private static class TrustTable
    {
        private const int CategoryPublic = 0;
        private const int CategoryPrivate = 1;
        private const int CategoryDomain = 2;

        /// <remarks>
        /// An adapter with several connections stays trusted only if all of them are;
        /// a failure reading the table returns empty so everything falls back to <see
        /// cref="NetworkTrust.Unknown"/>.
        /// </remarks>
        public static Dictionary<Guid, NetworkTrust> LoadTrustMap()
        {
            Dictionary<Guid, NetworkTrust> result = [];
            INetworkCollection? manager = null;
            INetworkEnumerator? items = null;
            try
            {
                // Creating the Network List Manager object is the first call that can throw; the
                // catch below turns that into an empty map.
                manager = (INetworkCollection)new NetworkListManagerClass();
                items = manager.Enumerate();
                // A one-slot array is reused so Next fetches exactly one item per call.
                INetworkItem[] one = new INetworkItem[1];
                // Next returns an HRESULT; any non-zero value, or a fetch of fewer than one item,
                // ends the enumeration.
                while (items.Next(1, one, out uint fetched) == 0 && fetched == 1)
                {
                    INetworkItem item = one[0];
                    INetworkItemSettings? settings = null;
                    try
                    {
                        Guid id = item.GetInterfaceId();
                        settings = item.GetSettings();
                        // Category 0 maps to Untrusted, 1 or 2 to Private, and any other value to
                        // Unknown.
                        NetworkTrust trust = settings.GetConnectionStatus() switch
                        {
                            CategoryPublic => NetworkTrust.Untrusted,
                            CategoryPrivate or CategoryDomain => NetworkTrust.Private,
                            _ => NetworkTrust.Unknown,
                        };
                        // An earlier non-Private entry for the same GUID is kept. For example,
                        // connections Private, then Untrusted, then Private store Untrusted. An
                        // earlier Unknown followed by Private stays Unknown.
                        result[id] = result.TryGetValue(id, out NetworkTrust known) && known != NetworkTrust.Private
                            ? known : trust;
                    }
                    finally
                    {
                        // Settings and item are released on every pass, even when a call above
                        // throws, and the slot is cleared so the array holds no released object.
                        Release(settings);
                        Release(item);
                        one[0] = null!;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception throws away entries already gathered, so callers get either the
                // full map or an empty one.
                result.Clear();
            }
            finally
            {
                // Runs after both success and failure; Release skips either object if it is still
                // null.
                Release(items);
                Release(manager);
            }

            return result;
        }

        /// <summary>
        /// Null and non-COM objects are ignored; for a COM object, ReleaseComObject drops the
        /// runtime wrapper's reference right away instead of waiting for finalization.
        /// </summary>
        private static void Release(object? comObject)
        {
            if (comObject != null && System.Runtime.InteropServices.Marshal.IsComObject(comObject))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
            }
        }
    }

    /// <summary>
    /// Member order in these ComImport interfaces fixes which native slot each call uses, so
    /// reordering, inserting or removing a member changes the native method that runs.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    private interface INetworkCollection
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] object GetItem(int flags);
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] INetworkItemSettings FindConnection(Guid id);
        INetworkEnumerator Enumerate();
    }

    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    private interface INetworkItem
    {
        INetworkItemSettings GetSettings();
        short GetKind();
        short GetState();
        int GetFlags();
        Guid GetConnectionId();
        Guid GetInterfaceId();
    }

    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    private interface INetworkEnumerator
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] object GetEnumerator();
        /// <summary>
        /// PreserveSig hands back the HRESULT instead of throwing, which the loop relies on;
        /// SizeParamIndex makes the array length follow requestedCount.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig] int Next(uint requestedCount, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 0)] INetworkItem[] result, out uint fetched);
    }

    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    private interface INetworkItemSettings
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string GetName();
        void SetName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name);
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string GetDescription();
        void SetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string description);
        Guid GetGuidValue();
        int GetStatusCode();
        INetworkEnumerator GetParentCollection();
        void GetCounters(out uint createdLow, out uint createdHigh, out uint connectedLow, out uint connectedHigh);
        short GetInternetState();
        short GetPriorityLevel();
        int GetLinkState();
        int GetConnectionStatus();
    }
}
