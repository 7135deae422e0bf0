namespace Miletec.Core.Accounts;

/// <summary>This computer, as the account's device slots know it.</summary>
public interface IDeviceIdentity
{
    /// <summary>A stable id for this computer.</summary>
    string Id { get; }

    /// <summary>The name shown for it in the device list.</summary>
    string Label { get; }
}
