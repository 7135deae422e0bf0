namespace Miletec.Core.Screens;

/// <summary>A corner of a widget's box.</summary>
public enum WidgetCorner
{
    /// <summary>
    /// Values run 0 to 3 in declared order, so reordering renumbers them.
    /// </summary>
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
