namespace Miletec.Core.Live;

/// <summary>Where a countdown stands. <see cref="Cleared"/> is the default, as <see cref="Countdown.Cleared"/> is.</summary>
public enum CountdownStatus
{
    /// <summary>Nothing set.</summary>
    Cleared,

    /// <summary>Set and waiting to run.</summary>
    Ready,

    Running,

    /// <summary>Ran down to zero.</summary>
    Finished,
}
