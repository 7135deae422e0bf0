using System;
using System.Collections.Generic;

namespace Miletec.Core.Output;

/// <summary>
/// What a screen broadcasts at.
///
/// It is the same value the NDI stream is negotiated at, so the number a screen
/// shows is what it actually sends.
/// </summary>
public static class NdiQualities
{
    public static IReadOnlyList<NdiQuality> All { get; } =
    [
        NdiQuality.Auto,
        NdiQuality.P1080,
        NdiQuality.P720,
        NdiQuality.P480,
        NdiQuality.P320,
    ];

    public static IReadOnlyList<NdiQuality> Ladder { get; } =
    [
        NdiQuality.P1080,
        NdiQuality.P720,
        NdiQuality.P480,
        NdiQuality.P320,
    ];

    /// <summary>The label shown next to the NDI name.</summary>
    public static string DisplayName(NdiQuality quality) => quality switch
    {
        NdiQuality.P1080 => "1080p",
        NdiQuality.P720 => "720p",
        NdiQuality.P480 => "480p",
        NdiQuality.P320 => "320p",
        _ => "Auto",
    };

    /// <summary>
    /// Lines of resolution for one rung of the ladder. <c>0</c> is Auto's, whose
    /// real number depends on the canvas it rides.
    /// </summary>
    public static int Lines(NdiQuality quality)
    {
        return quality switch
        {
            NdiQuality.P1080 => 1080,
            NdiQuality.P720 => 720,
            NdiQuality.P480 => 480,
            NdiQuality.P320 => 320,
            _ => 0,
        };
    }

    /// <summary>A value that is always one of the ladder, whatever arrives.</summary>
    public static NdiQuality Normalize(NdiQuality quality) =>
        Enum.IsDefined(quality) ? quality : NdiQuality.Auto;

    /// <summary>
    /// Reads what is stored back into a rung, falling back to Auto on a value the
    /// ladder has no name for.
    ///
    /// A profile written by a build that had a rung this one does not would
    /// otherwise make Miletec throw at start-up, and would throw again on every
    /// start-up after that — the one failure nobody can get past without
    /// hand-editing the file.
    /// </summary>
    public static NdiQuality Parse(string? stored) =>
        Enum.TryParse(stored, ignoreCase: true, out NdiQuality quality)
            ? Normalize(quality)
            : NdiQuality.Auto;

    /// <summary>
    /// Whole and even, so no encoder is ever asked for an odd number of pixels.
    /// </summary>
    private static int Even(int value) => Math.Max(2, value - value % 2);

    private static int Even(double value) =>
        Math.Max(2, (int)Math.Round(value / 2.0) * 2);

    /// <summary>
    /// The canvas a screen broadcasts at: the transmitter side of one pipeline.
    ///
    /// The height is shortened to the rung's lines, never enlarged, and the
    /// aspect is preserved, because a scene redrawn at another shape is not the
    /// same scene any more.
    /// </summary>
    public static (int Width, int Height) Size(NdiQuality quality, int canvasWidth, int canvasHeight)
    {
        if (canvasWidth <= 0 || canvasHeight <= 0)
            return (1920, 1080);

        var lines = Lines(Normalize(quality));
        if (lines <= 0 || lines >= canvasHeight)
            return (Even(canvasWidth), Even(canvasHeight));

        var ratio = (double)lines / canvasHeight;
        return (Even(canvasWidth * ratio), Even(lines));
    }
}

/// <summary>What an NDI stream is sent at. Stored by name.</summary>
public enum NdiQuality
{
    /// <summary>Follows the canvas.</summary>
    Auto,

    P1080,
    P720,
    P480,
    P320,
}
