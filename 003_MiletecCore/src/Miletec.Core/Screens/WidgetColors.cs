namespace Miletec.Core.Screens;

/// <summary>The colours a widget starts with, as the database's defaults write them.</summary>
public static class WidgetColors
{
    public const string White = "#FFFFFF";
    public const string Black = "#000000";
}
