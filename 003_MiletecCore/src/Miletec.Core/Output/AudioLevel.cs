using System;

namespace Miletec.Core.Output;

/// <summary>
/// One stereo peak reading. Engine samples are linear 0…1.
/// </summary>
public readonly record struct AudioLevel(double Left, double Right)
{
    /// <summary>The level a meter's floor represents — quieter than this reads empty.</summary>
    public const double FloorDecibels = -60;

    /// <summary>Below this fraction of a meter's height sits its green.</summary>
    public const double GreenTop = 0.70;
    /// <summary>Above this fraction sits its top band.</summary>
    public const double GoldTop = 0.90;

    /// <summary>Maps a linear level onto a meter's 0…1 height on a decibel scale.</summary>
    public static double Fraction(double level)
    {
        if (!double.IsFinite(level) || level <= 0) return 0;
        var db = 20 * Math.Log10(level);
        return Math.Clamp((db - FloorDecibels) / -FloorDecibels, 0, 1);
    }
}
