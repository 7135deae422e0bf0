namespace Miletec.Core.Playback;

/// <summary>Whether a clip starts over when it ends.</summary>
public enum RepeatMode
{
    Off,

    /// <summary>The clip repeats.</summary>
    One,
}
