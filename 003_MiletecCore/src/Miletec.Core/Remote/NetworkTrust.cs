namespace Miletec.Core.Remote;

/// <summary>What the system says of a network.</summary>
public enum NetworkTrust
{
    Unknown,

    /// <summary>A home, work or domain network.</summary>
    Private,

    /// <summary>A public network.</summary>
    Untrusted,
}
