namespace Miletec.Core.Screens;

/// <summary>How a widget aligns its lines. Stored by name.</summary>
public enum WidgetTextAlignment
{
    Left,
    Center,
    Right,
    Justify,
}
