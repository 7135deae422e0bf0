using System.Collections.Generic;

namespace Miletec.Core.Screens;

/// <summary>
/// The default per-screen safety zone, and how it adjusts one screen's widget styles.
/// </summary>
/// <remarks>
/// Percentages of the canvas, inset from every edge by the same amount - a symmetric safety zone
/// around the unchanged centred layout, never a layout shift.
/// </remarks>
public static class SafeArea
{
    /// <summary>What a fresh install ships with.</summary>
    public const double DefaultPercent = 5;

    /// <summary>The ceiling: even at 10% a side, 80% of the canvas stays usable.</summary>
    public const double MaxPercent = 10;

    /// <summary>
    /// The largest share of a widget's content span that the zone may take from it along one axis.
    /// </summary>
    private const double OpposingPadReserve = 0.5;

    /// <summary>The choices the preferences picker offers, as percentages, ascending.</summary>
    public static IReadOnlyList<double> Choices { get; } = [0.0, 2.5, DefaultPercent, 7.5, MaxPercent];

    /// <summary>Clamped into the stored range. A NaN falls to 0 (none) - the one value the
    /// range check would otherwise wave through, since NaN compares false everywhere.</summary>
    public static double Clamp(double percent) => double.IsFinite(percent) ? Math.Clamp(percent, 0, MaxPercent) : 0;

    /// <summary>The inset rectangle: everything but the Percent ring around a Width-by-Height screen.</summary>
    public static WidgetRect Area(int canvasWidth, int canvasHeight, double percent)
    {
        double clamped = Clamp(percent);
        // A 1920-by-1080 canvas at 5% gives x = 96 and y = 54, so the area is 1728 by 972.
        // Math.Round rounds a midpoint to the even neighbour.
        int x = (int)Math.Round(canvasWidth * clamped / 100d);
        int y = (int)Math.Round(canvasHeight * clamped / 100d);
        // With the percent capped at 10, the two insets take at most 20% of each side. The floor
        // at 0 matters only for a negative canvas size.
        return new WidgetRect(x, y, Math.Max(0, canvasWidth - 2 * x), Math.Max(0, canvasHeight - 2 * y));
    }

    /// <summary>
    /// Raises one widget's padding so its content clears the safety zone: each pad grows until the
    /// content edge reaches the zone edge, but the two pads of an axis never take more than half of
    /// the content span between them.
    /// </summary>
    /// <remarks>
    /// A pad is always raised, never lowered: a widget configured with more room than the zone
    /// alone would give it keeps that room. A screen with <paramref name="percent"/> 0 (or a
    /// widget that needs no change) comes back as the same <paramref name="style"/> instance,
    /// so nothing is allocated.
    /// </remarks>
    public static WidgetStyle Apply(WidgetStyle style, WidgetRect bounds,
        int canvasWidth, int canvasHeight, double percent)
    {
        ArgumentNullException.ThrowIfNull(style);
        double clamped = Clamp(percent);
        // A widget with no extent has nothing to pull in, so it comes back untouched, just like a
        // zero zone.
        if (clamped <= 0 || bounds.Width <= 0 || bounds.Height <= 0) return style;

        // The zone edges here are not rounded, unlike in Area, so the pads can come out
        // fractional.
        var (left, right) = Pull(bounds.X, bounds.Right, style.PaddingLeft, style.PaddingRight,
            canvasWidth * clamped / 100, canvasWidth - canvasWidth * clamped / 100);
        var (top, bottom) = Pull(bounds.Y, bounds.Bottom, style.PaddingTop, style.PaddingBottom,
            canvasHeight * clamped / 100, canvasHeight - canvasHeight * clamped / 100);

        // Exact double comparison is enough here, because Pull returns the original pads unchanged
        // whenever it has nothing to do.
        if (left == style.PaddingLeft && right == style.PaddingRight
            && top == style.PaddingTop && bottom == style.PaddingBottom)
            return style;
        return style with
        {
            PaddingLeft = left,
            PaddingRight = right,
            PaddingTop = top,
            PaddingBottom = bottom
        };
    }

    /// <summary>One axis of <see cref="Apply"/>: the padding that moves the content edges
    /// <c>start + padLow</c> and <c>end - padHigh</c> to the zone edges <paramref name="zoneStart"/>
    /// and <paramref name="zoneEnd"/>, scaled down so the two together take at most half
    /// of the content span.</summary>
    private static (double Low, double High) Pull(double start, double end,
        double padLow, double padHigh, double zoneStart, double zoneEnd)
    {
        double low = start + padLow;
        double high = end - padHigh;
        double span = high - low;
        // A non-positive span also covers padding that already overlaps, which the reserve cap
        // could not scale sensibly.
        if (span <= 0) return (padLow, padHigh);    // nothing to show - change nothing
        // Clamping at 0 keeps a pad from ever shrinking when the content already lies inside the
        // zone.
        double towardStart = Math.Max(0, zoneStart - low);
        double towardEnd = Math.Max(0, high - zoneEnd);
        double total = towardStart + towardEnd;
        if (total <= 0) return (padLow, padHigh);
        // Take span 100 with pulls of 80 and 40. The total is 120 and the cap is 50, so the scale
        // is 50/120. The pads grow by about 33.3 and 16.7, in the same 2:1 ratio.
        double scale = Math.Min(total, span * OpposingPadReserve) / total;
        return (padLow + towardStart * scale, padHigh + towardEnd * scale);
    }
}
