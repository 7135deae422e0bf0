using System.Runtime.InteropServices;

namespace RemoteSerialization;

internal static partial class NetworkAdapters
{
    /// <summary>Windows' Network List Manager (CLSID_NetworkListManager), the table behind each network's category.</summary>
    /// <remarks>Off Windows creating it throws, and <see cref="TrustTable.LoadTrustMap"/> falls back to an empty map.</remarks>
    [ComImport]
    [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    private class NetworkListManagerClass
    {
    }
}
