namespace Miletec.Infrastructure;

internal static partial class NetworkAdapters
{
    /// <summary>
    /// Windows' Network List Manager, the COM class behind the Public/Private network setting; created
    /// as <see cref="INetworkCollection"/>. Off Windows creating it throws, and the trust table is empty.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    private class NetworkListManagerClass
    {
    }
}
