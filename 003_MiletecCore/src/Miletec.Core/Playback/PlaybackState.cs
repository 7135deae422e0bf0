namespace Miletec.Core.Playback;

/// <summary>What a player is doing. The numbers are the native engine's.</summary>
public enum PlaybackState
{
    /// <summary>Nothing loaded.</summary>
    Idle = 0,

    Opening = 1,
    Playing = 2,
    Paused = 3,
    Ended = 4,
    Failed = 5,

    /// <summary>Nothing on air; the same as Idle.</summary>
    Empty = Idle,
}
