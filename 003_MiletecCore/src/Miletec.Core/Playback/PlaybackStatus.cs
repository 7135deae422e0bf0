using System;

namespace Miletec.Core.Playback;

/// <summary>What the transport bar shows for the clip on air.</summary>
public sealed record PlaybackStatus(
    PlaybackState State,
    TimeSpan Position,
    TimeSpan Duration,
    double Volume,
    bool IsMuted,
    RepeatMode Repeat)
{
    /// <summary>True while the clip is running.</summary>
    public bool IsPlaying => State is PlaybackState.Playing;
}
