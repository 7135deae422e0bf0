using Miletec.Core.MediaLibrary;
using Miletec.Core.Primitives;
using System;

namespace Miletec.Core.Playback;

/// <summary>
/// The pure decisions behind playback: what a clip is, what it repeats, where the volume rests.
/// No engine, no clock — the engine is I/O, these are its rules.
/// </summary>
public static class PlaybackRules
{
    /// <summary>10 s each way — enough to hear a cue point again, not to lose one.</summary>
    private static readonly TimeSpan SkipDistance = TimeSpan.FromSeconds(10);

    /// <summary>The rest volume.</summary>
    public const double DefaultVolume = 0.8;

    /// <summary>One arrow tap, one 5 % step.</summary>
    public const double VolumeStep = 0.05;

    public static readonly Miletec.Core.Primitives.Error FileMissing = new Miletec.Core.Primitives.Error("playback.file_missing", "The item's file is gone from disk.");
    public static readonly Miletec.Core.Primitives.Error CannotOpen = new Miletec.Core.Primitives.Error("playback.cannot_open", "That file won't play in Miletec.");

    /// <summary>10 s each way — enough to hear a cue point again, not to lose one.</summary>
    public static TimeSpan SkipBy => SkipDistance;

    /// <summary>Video and audio go on air; images and text belong on a canvas.</summary>
    public static bool Plays(MediaKind kind) => kind is MediaKind.Audio or MediaKind.Video;

    /// <summary>Off turns into loop-one; either loop mode turns back into off.</summary>
    public static RepeatMode NextRepeat(RepeatMode current) =>
        current is RepeatMode.Off ? RepeatMode.One : RepeatMode.Off;

    /// <summary>Clamps a volume into 0…1; a non-finite one falls to silence.</summary>
    public static double ClampVolume(double volume) =>
        double.IsFinite(volume) ? Math.Clamp(volume, 0, 1) : 0;

    /// <summary>
    /// A seek target inside the clip — before 0:00 is 0:00, past the end is the end.
    /// An unknown Duration (0) leaves the target un-capped: the clip is still decoding.
    /// </summary>
    public static TimeSpan ClampPosition(TimeSpan position, TimeSpan duration) =>
        position < TimeSpan.Zero ? TimeSpan.Zero :
        duration > TimeSpan.Zero && position > duration ? duration :
        position;

    /// <summary>
    /// "h:mm:ss" past an hour, "m:ss" under it.
    /// </summary>
    public static string FormatTime(TimeSpan time)
    {
        var total = time <= TimeSpan.Zero ? 0 : (long)Math.Floor(time.TotalSeconds);
        var h = total / 3600;
        var m = (total / 60) % 60;
        var s = total % 60;
        return h <= 0
            ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}:{1:00}", m, s)
            : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}:{1:00}:{2:00}", h, m, s);
    }
}
