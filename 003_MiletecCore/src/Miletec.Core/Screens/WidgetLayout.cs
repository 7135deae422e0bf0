namespace Miletec.Core.Screens;

/// <summary>
/// Pure geometry for the widget canvas: keeping a widget inside its screen and
/// growing or shrinking it by a corner. Kept free of any UI type so the
/// editor's move and resize handles are unit-testable on their own.
/// </summary>
public static class WidgetLayout
{
    /// <summary>Smallest width a widget can be resized or saved to.</summary>
    public const int MinWidth = 80;

    /// <summary>Smallest height a widget can be resized or saved to.</summary>
    public const int MinHeight = 40;

    /// <summary>
    /// Clamps a rect into the canvas: sized within
    /// <c>[MinWidth..max(MinWidth, canvas)]</c> x <c>[MinHeight..max(MinHeight, canvas)]</c>
    /// and wholly inside the canvas at the (clamped) size.
    /// </summary>
    public static WidgetRect Clamp(WidgetRect rect, int canvasWidth, int canvasHeight)
    {
        var width = Math.Clamp(rect.Width, MinWidth, Math.Max(MinWidth, canvasWidth));
        var height = Math.Clamp(rect.Height, MinHeight, Math.Max(MinHeight, canvasHeight));

        // Position is clamped after size so the clamped size fits; on a canvas narrower than
        // MinWidth, x is pinned to 0 and the widget overhangs.
        var x = Math.Clamp(rect.X, 0, Math.Max(0, canvasWidth - width));
        var y = Math.Clamp(rect.Y, 0, Math.Max(0, canvasHeight - height));

        return new WidgetRect(x, y, width, height);
    }

    /// <summary>Moves <paramref name="rect"/> by a delta, clamped into the canvas.</summary>
    public static WidgetRect Move(WidgetRect rect, int deltaX, int deltaY,
                                  int canvasWidth, int canvasHeight)
    {
        var moved = rect with { X = rect.X + deltaX, Y = rect.Y + deltaY };
        return Clamp(moved, canvasWidth, canvasHeight);
    }

    /// <summary>
    /// Drags one corner by a delta. The opposite corner stays anchored; if that
    /// would make the widget narrower than <see cref="MinWidth"/> or shorter
    /// than <see cref="MinHeight"/>, the corner is pulled back so the size
    /// holds, then the edges are kept on the canvas and the whole thing is
    /// clamped into it.
    /// </summary>
    public static WidgetRect Resize(WidgetRect rect, WidgetCorner corner,
                                    int deltaX, int deltaY,
                                    int canvasWidth, int canvasHeight)
    {
        var left = rect.X;
        var top = rect.Y;
        var right = rect.Right;
        var bottom = rect.Bottom;

        switch (corner)
        {
            case WidgetCorner.TopLeft:
                left += deltaX;
                top += deltaY;
                break;
            case WidgetCorner.TopRight:
                right += deltaX;
                top += deltaY;
                break;
            case WidgetCorner.BottomLeft:
                left += deltaX;
                bottom += deltaY;
                break;
            // BottomRight and any other corner value land here.
            default:
                right += deltaX;
                bottom += deltaY;
                break;
        }

        // E.g. TopLeft with X=100, Width=100 (right 200) and deltaX=+50 gives left 150, width 50,
        // so left is pulled back to 120.
        if (right - left < MinWidth)
        {
            if (corner is WidgetCorner.TopLeft or WidgetCorner.BottomLeft)
                left = right - MinWidth;
            else
                right = left + MinWidth;
        }

        if (bottom - top < MinHeight)
        {
            if (corner is WidgetCorner.TopLeft or WidgetCorner.TopRight)
                top = bottom - MinHeight;
            else
                bottom = top + MinHeight;
        }

        // Trimming edges to the canvas can shrink the size below the minimum again; the final
        // Clamp restores it and shifts the widget back inside.
        left = Math.Max(0, left);
        top = Math.Max(0, top);
        right = Math.Min(canvasWidth, right);
        bottom = Math.Min(canvasHeight, bottom);

        return Clamp(new WidgetRect(left, top, right - left, bottom - top),
                     canvasWidth, canvasHeight);
    }
}
