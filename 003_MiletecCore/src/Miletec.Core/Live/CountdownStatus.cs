namespace Miletec.Core.Live;

/// <summary>Where a countdown stands.</summary>
public enum CountdownStatus
{
    /// <summary>Set and waiting to run.</summary>
    Ready,

    Running,

    /// <summary>Ran down to zero.</summary>
    Finished,

    /// <summary>Nothing set.</summary>
    Cleared,
}
