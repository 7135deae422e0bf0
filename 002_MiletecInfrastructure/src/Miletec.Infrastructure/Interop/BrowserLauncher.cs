using System.ComponentModel;
using System.Diagnostics;
using Miletec.Core.Abstractions;

namespace Miletec.Infrastructure.Interop;

/// <summary>Opens a web page in the default browser through the Windows shell.</summary>
public sealed class BrowserLauncher : ILauncher
{
    /// <summary>Whether the shell took the address; false when there is no browser to hand it to.</summary>
    public bool OpenInBrowser(string address)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(address);

        try
        {
            using var process = Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
            return true;
        }
        catch (Exception exception) when (
            exception is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }
}
