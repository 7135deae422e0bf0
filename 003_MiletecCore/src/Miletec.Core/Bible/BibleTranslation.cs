namespace Miletec.Core.Bible;

/// <summary>
/// A translation the application holds: a code, a name users see, and a language code.
/// </summary>
public sealed record BibleTranslation(string Code, string Name, string Language)
{
    /// <summary>The Tamil Bible.</summary>
    public static BibleTranslation TamilBsi { get; } = new(
        "ta-bsi",
        "பரிசுத்த வேதாகமம் — BSI",
        "Tamil");

    /// <summary>The Hindi Bible.</summary>
    public static BibleTranslation HindiOv { get; } = new("hi-ov", "Hindi O.V.", "Hindi");

    /// <summary>The Telugu Bible.</summary>
    public static BibleTranslation TeluguOv { get; } = new("te-ov", "Telugu O.V.", "Telugu");

    /// <summary>The Malayalam Bible.</summary>
    public static BibleTranslation MalayalamOv { get; } = new("ml-ov", "Malayalam O.V.", "Malayalam");

    /// <summary>
    /// Lists and pickers show the name users see, not the code.
    /// </summary>
    public override string ToString() => Name;
}
