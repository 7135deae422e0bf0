namespace Miletec.Core.Screens;

/// <summary>Settings every widget starts from.</summary>
public static class Global
{
    /// <summary>The font a widget's text is drawn in until one is chosen, as the database's default writes it.</summary>
    public const string DefaultFontFamily = "Segoe UI";
}
