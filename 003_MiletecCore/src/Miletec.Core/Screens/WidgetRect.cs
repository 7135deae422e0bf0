namespace Miletec.Core.Screens;

/// <summary>An axis-aligned rectangle on the widget canvas, in canvas pixels.</summary>
public readonly record struct WidgetRect(int X, int Y, int Width, int Height)
{
    /// <summary>
    /// A rect flush with the canvas edge has Right equal to the canvas width.
    /// </summary>
    public int Right => X + Width;

    public int Bottom => Y + Height;
}
