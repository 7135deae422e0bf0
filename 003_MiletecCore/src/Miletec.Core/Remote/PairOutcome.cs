namespace Miletec.Core.Remote;

/// <summary>What came of a pairing attempt.</summary>
public enum PairOutcome
{
    Paired,
    Rejected,
    TooManyDevices,
}
