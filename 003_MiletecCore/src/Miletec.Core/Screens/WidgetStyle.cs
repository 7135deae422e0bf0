namespace Miletec.Core.Screens;

/// <summary>
/// How a widget's text is drawn, independent of <b>what</b> it says.
///
/// The shape mirrors CSS deliberately: a family string, a weight number,
/// colours with their own opacity, letter/line spacing relative to the font
/// size, an optional outline and a drop shadow. <see cref="WidgetStyle.Default"/>
/// ships with no outline and no background.
///
/// The family is a preference, not a promise: a machine that lacks it falls
/// back the way the renderer's font list says it should.
/// </summary>
/// <param name="FontSize">
/// Font size in canvas pixels, or <see cref="FitFontSize"/> (0) to fit the
/// text into the widget rectangle.
/// </param>
/// <param name="OutlineWidth">
/// Width of the text outline stroke, in pixels. Inert while the outline is off.
/// </param>
public sealed record WidgetStyle(
    string FontFamily,
    int FontWeight,
    bool IsItalic,
    string TextColor,
    double TextOpacity,
    string BackgroundColor,
    double BackgroundOpacity,
    string? OutlineColor,
    double ShadowDepth,
    TextCapitalization Capitalization,
    double LineHeight,
    double LetterSpacing,
    WidgetTextAlignment Alignment,
    double FontSize = WidgetStyle.FitFontSize,
    double PaddingTop = WidgetStyle.DefaultPadding,
    double PaddingRight = WidgetStyle.DefaultPadding,
    double PaddingBottom = WidgetStyle.DefaultPadding,
    double PaddingLeft = WidgetStyle.DefaultPadding,
    double OutlineWidth = WidgetStyle.DefaultOutlineWidth)
{
    /// <summary>Default outline stroke width, in pixels.</summary>
    public const double DefaultOutlineWidth = 6.0;

    /// <summary>Smallest and largest stroke the slider offers, in pixels.</summary>
    public const double MinOutlineWidth = 1.0;
    public const double MaxOutlineWidth = 20.0;

    /// <summary>
    /// Font size 0 means "fit the widget"; the rest bound and step a
    /// deliberate size.
    /// </summary>
    public const double FitFontSize = 0;
    public const double MinFontSize = 8;
    public const double MaxFontSize = 320;
    public const double FontSizeStep = 2;

    /// <summary>Inset between the rectangle's edges and the text block.</summary>
    public const double DefaultPadding = 24;

    /// <summary>
    /// Upper bound shared by all four sides. A padding wider than this is not
    /// padding any more - it is a way to empty a widget.
    /// </summary>
    public const double MaxPadding = 400;

    /// <summary>
    /// The weight scale, the same one CSS uses. The extremes are Thin and
    /// Black.
    /// </summary>
    public const int MinFontWeight = 100;
    public const int MaxFontWeight = 900;

    /// <summary>
    /// How tight or slack lines may sit, as a multiple of the font size.
    /// Below the minimum lines collide; above the maximum a caption no longer
    /// reads as one paragraph.
    /// </summary>
    public const double MinLineHeight = 0.6;
    public const double MaxLineHeight = 3.0;

    /// <summary>
    /// Tracking relative to the font size. The negative end is real and useful:
    /// a headline caption can sit slightly tight to read as one unit.
    /// </summary>
    public const double MinLetterSpacing = -0.2;
    public const double MaxLetterSpacing = 1.0;

    /// <summary>Deepest drop shadow, in pixels.</summary>
    public const double MaxShadowDepth = 40;

    /// <summary>Longest font family name accepted.</summary>
    public const int MaxFontFamilyLength = 120;

    /// <summary>The working style: centred text with no outline and no background.</summary>
    public static WidgetStyle Default { get; } = new(
        FontFamily: Global.DefaultFontFamily,
        FontWeight: 600,
        IsItalic: false,
        TextColor: WidgetColors.White,
        TextOpacity: 1.0,
        BackgroundColor: WidgetColors.Black,
        BackgroundOpacity: 0.0,
        OutlineColor: null,
        ShadowDepth: 0,
        Capitalization: TextCapitalization.None,
        LineHeight: 1.2,
        LetterSpacing: 0,
        Alignment: WidgetTextAlignment.Center);

    /// <summary>Whether a deliberate size is set, rather than fit-to-rect.</summary>
    public bool HasOwnFontSize => FontSize >= MinFontSize;

    /// <summary>Whether the text has any outline at all.</summary>
    public bool HasOutline => OutlineColor is not null;

    /// <summary>Whether the widget paints any backing behind the text at all.</summary>
    public bool HasBackground => BackgroundOpacity > 0;

    /// <summary>
    /// Brings any instance, however constructed, to a state that can be drawn
    /// and compared - every member written back in range, colours reduced to
    /// the canonical form, enums to defined values. Invalid values fall back
    /// to <see cref="Default"/>'s rather than throwing: <see cref="WidgetStyle"/>
    /// is a constructible type, and a type with a public constructor must not
    /// be able to crash on an input it was always allowed to be handed.
    /// </summary>
    public WidgetStyle Normalize()
    {
        // Trimming comes before the length cut, so surrounding spaces never count toward the 120
        // characters.
        var family = string.IsNullOrWhiteSpace(FontFamily) ? Default.FontFamily : FontFamily.Trim();
        // The cut keeps a long name within IsSafeFontFamily's length check.
        if (family.Length > MaxFontFamilyLength) family = family[..MaxFontFamilyLength];
        // A comma, colon, slash, backslash, hash, percent or control character
        // is legal inside a CSS value but never part of a font name. The name
        // is written into a `font-family` declaration, so an unsafe one falls
        // back to the default family.
        if (!IsSafeFontFamily(family)) family = Default.FontFamily;

        // IsItalic is copied unchanged because any bool is valid. FontSize below 8, or not finite,
        // becomes 0 (fit), and above 320 it is capped: 5 becomes 0 and 400 becomes 320.
        // OutlineWidth is normalised even with no outline, so turning an outline on later starts
        // from a valid width.
        return this with
        {
            FontFamily = family,
            FontWeight = Math.Clamp(FontWeight, MinFontWeight, MaxFontWeight),
            TextColor = HexColor.Normalize(TextColor),
            TextOpacity = WriteBack(TextOpacity, Default.TextOpacity, 0.0, 1.0),
            BackgroundColor = HexColor.Normalize(BackgroundColor),
            BackgroundOpacity = WriteBack(BackgroundOpacity, Default.BackgroundOpacity, 0.0, 1.0),
            OutlineColor = OutlineColor is null ? null : HexColor.Normalize(OutlineColor),
            ShadowDepth = WriteBack(ShadowDepth, Default.ShadowDepth, 0.0, MaxShadowDepth),
            Capitalization = System.Enum.IsDefined(Capitalization) ? Capitalization : TextCapitalization.None,
            LineHeight = WriteBack(LineHeight, Default.LineHeight, MinLineHeight, MaxLineHeight),
            LetterSpacing = WriteBack(LetterSpacing, Default.LetterSpacing, MinLetterSpacing, MaxLetterSpacing),
            Alignment = System.Enum.IsDefined(Alignment) ? Alignment : WidgetTextAlignment.Center,
            FontSize = !double.IsFinite(FontSize) || FontSize < MinFontSize ? FitFontSize : Math.Min(FontSize, MaxFontSize),
            PaddingTop = WriteBack(PaddingTop),
            PaddingRight = WriteBack(PaddingRight),
            PaddingBottom = WriteBack(PaddingBottom),
            PaddingLeft = WriteBack(PaddingLeft),
            OutlineWidth = WriteBack(OutlineWidth, DefaultOutlineWidth, MinOutlineWidth, MaxOutlineWidth),
        };
    }

    /// <summary>
    /// Whether a family name can be written into a <c>font-family</c>
    /// declaration unchanged.
    /// </summary>
    public static bool IsSafeFontFamily(string? name) =>
        !string.IsNullOrWhiteSpace(name)
        && name.Length <= MaxFontFamilyLength
        && !name.Any(static c => char.IsControl(c) || c is ',' or '/' or '\\' or '#' or '%' or ':'
            or ';' or '{' or '}' or '"' or '\'');

    /// <summary>
    /// A value that is not finite takes the fallback rather than the clamp: NaN would pass through
    /// Math.Clamp unchanged, and infinity would land on an extreme instead. For example, LineHeight
    /// NaN becomes 1.2, and 5.0 becomes 3.0.
    /// </summary>
    private static double WriteBack(double value, double fallback, double min, double max)
    {
        if (!double.IsFinite(value)) return fallback;
        return Math.Clamp(value, min, max);
    }

    /// <summary>
    /// A padding that is not finite becomes 0, not DefaultPadding, and the range is 0 to 400. So
    /// -10 becomes 0 and 900 becomes 400.
    /// </summary>
    private static double WriteBack(double value) => WriteBack(value, 0.0, 0.0, MaxPadding);
}
