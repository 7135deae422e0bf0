namespace Miletec.Core.Playback;

/// <summary>What a player is doing. The numbers are the native engine's.</summary>
public enum PlaybackState
{
    /// <summary>Nothing on air.</summary>
    Empty = 0,

    /// <summary>A player that has loaded nothing.</summary>
    Idle = 1,

    Opening = 2,
    Playing = 3,
    Paused = 4,
    Ended = 5,
    Failed = 6,
}
