using System.Security;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;

namespace Miletec.Infrastructure.Accounts;

/// <summary>The stable machine-derived identity: a salted hash of Windows'
/// <c>MachineGuid</c>, or of an id minted once in the session directory
/// when the guid cannot be read.</summary>
public sealed class MachineDeviceIdentity : IDeviceIdentity
{
    private const string MachineKeyPath = @"SOFTWARE\Microsoft\Cryptography";
    private const string MachineGuidValue = "MachineGuid";
    private const string IdSalt = "Miletec/device-id/v1";
    private const int MaxLabelLength = 64;

    private readonly Lazy<string> _id;
    private readonly Lazy<string> _label;

    public MachineDeviceIdentity(IAppPaths paths)
        : this(paths, ReadMachineGuid)
    {
    }

    /// <summary>Seam-injected constructor: tests supply a deterministic
    /// <paramref name="readMachineGuid"/> source (standing in for the
    /// registry's <c>MachineGuid</c>) and an app-owned session directory,
    /// to exercise both the stable-Windows-identity branch and the
    /// minted-app-file fallback without the Windows registry.</summary>
    internal MachineDeviceIdentity(IAppPaths paths, Func<string?> readMachineGuid)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(readMachineGuid);
        _id = new Lazy<string>(() => ComputeId(paths, readMachineGuid));
        _label = new Lazy<string>(ComputeLabel);
    }

    /// <inheritdoc />
    public string Id => _id.Value;

    /// <inheritdoc />
    public string Label => _label.Value;

    /// <summary>Windows' stable <c>MachineGuid</c> (read from the 64-bit view),
    /// salted and hashed because the guid is a hardware identifier and must
    /// never leave the machine raw. Falls back to an app-minted file in the
    /// session directory when the guid is unreadable, so the fallback id is
    /// equally stable while that file survives.</summary>
    private static string ComputeId(IAppPaths paths, Func<string?> readMachineGuid)
    {
        var raw = readMachineGuid() ?? MintedId(paths);
        return Convert.ToHexStringLower(
            SHA256.HashData(Encoding.UTF8.GetBytes($"{IdSalt}:{raw}")));
    }

    private static string? ReadMachineGuid()
    {
        try
        {
            using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var cryptography = key.OpenSubKey(MachineKeyPath);
            var guid = cryptography?.GetValue(MachineGuidValue) as string;
            return string.IsNullOrEmpty(guid) ? null : guid;
        }
        catch (Exception exception) when (exception is SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    private static string MintedId(IAppPaths paths)
    {
        var file = Path.Combine(paths.SessionDirectory, "device-id");
        try
        {
            if (File.Exists(file))
            {
                var existing = File.ReadAllText(file).Trim();
                if (existing.Length > 0)
                {
                    return existing;
                }
            }

            var minted = Guid.NewGuid().ToString("N");
            File.WriteAllText(file, minted);
            return minted;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // No writable store: a machine-name-derived id is still stable
            // enough for the device count.
            return "local-" + Environment.MachineName;
        }
    }

    /// <summary>The computer name, whitespace-trimmed and capped at
    /// 64 characters, or <c>"This computer"</c> wherever it cannot be
    /// read.</summary>
    private static string ComputeLabel()
    {
        try
        {
            var trimmed = Environment.MachineName.Trim();
            return trimmed.Length switch
            {
                0 => "This computer",
                > MaxLabelLength => trimmed[..MaxLabelLength],
                _ => trimmed,
            };
        }
        catch (InvalidOperationException)
        {
            return "This computer";
        }
    }
}
