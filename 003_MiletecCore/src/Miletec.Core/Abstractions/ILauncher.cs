namespace Miletec.Core.Abstractions;

/// <summary>Hands an address to the system.</summary>
public interface ILauncher
{
    /// <summary>Opens the address in the default browser; false when nothing opened it.</summary>
    bool OpenInBrowser(string address);
}
