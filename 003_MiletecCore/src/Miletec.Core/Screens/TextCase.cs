namespace Miletec.Core.Screens;

/// <summary>
/// A widget's text as it is drawn, never as it is stored.
/// </summary>
public static class TextCase
{
    /// <summary>
    /// Applies <paramref name="capitalization"/> with the current culture's casing
    /// rules.
    /// </summary>
    /// <remarks>
    /// Title lowers the text first, because ToTitleCase leaves words that are all
    /// upper case as they are.</remarks>
    public static string Apply(string text, TextCapitalization capitalization)
    {
        if (string.IsNullOrEmpty(text)) { return string.Empty; }

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        return capitalization switch
        {
            TextCapitalization.Upper => text.ToUpper(culture),
            TextCapitalization.Lower => text.ToLower(culture),
            TextCapitalization.Title => culture.TextInfo.ToTitleCase(text.ToLower(culture)),
            _ => text
        };
    }
}
