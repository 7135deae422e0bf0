/*
 * Draws a text string inside the element at a font size fitted to the space left after padding. It
 * can add an outline pen, a drop shadow, letter spacing and a line-height factor. Every styling
 * value is a dependency property whose coerce callback clamps or replaces bad input, and a change
 * forces a new render. OnRender shrinks the padding with Fit, builds a typeface, takes a size from
 * TextFit.AtMost or TextFit.Largest, then draws through DrawFlowed or DrawSpaced. Measurer and
 * OnRender test letter spacing against the same 0.001 threshold, so sizing measures text the way
 * the chosen draw method lays it out.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;

namespace Miletec.Features.Shared.Controls;

/// <summary>
/// Yazıyı verilen kutuya sığacak boyutta; isteğe bağlı kontur, gölge, harf aralığı ve satır yüksekliğiyle çizer.
/// </summary>
public sealed class StyledTextBlock : FrameworkElement
{
    /// <summary>Boyutlandırmada varsayılabilecek en çok satır sayısı.</summary>
    private const int MaxMinLines = 12;
    /// <summary>Sabit yazı boyutunun dikkate alındığı en küçük değer.</summary>
    private const double MinimumFontSize = WidgetStyle.MinFontSize;
    /// <summary>Dolgudan sonra geride kalması gereken en küçük uzunluk; dolgu bu yüzey için anlamını yitirmesin diye.</summary>
    private const double MinimumDrawArea = 8;

    public static readonly DependencyProperty TextProperty = Register<string>(
        nameof(Text), string.Empty, CoerceText);

    public static readonly DependencyProperty FontFamilyNameProperty = Register<string>(
        nameof(FontFamilyName), "Segoe UI", CoerceFamily);

    public static readonly DependencyProperty FontWeightValueProperty = Register<int>(
        nameof(FontWeightValue), 600, CoerceWeight);

    public static readonly DependencyProperty IsItalicProperty = Register<bool>(
        nameof(IsItalic), false, CoerceItalic);

    public static readonly DependencyProperty FillProperty = Register<Brush>(
        nameof(Fill), Brushes.White, CoerceFill);

    public static readonly DependencyProperty TextOpacityProperty = Register<double>(
        nameof(TextOpacity), 1, CoerceOpacity);

    public static readonly DependencyProperty OutlineProperty = Register<Brush?>(
        nameof(Outline), (Brush?)null, CoerceOutlineBrush);

    public static readonly DependencyProperty OutlinePercentProperty = Register<double>(
        nameof(OutlinePercent), 6, CoerceOutline);

    public static readonly DependencyProperty LineHeightFactorProperty = Register<double>(
        nameof(LineHeightFactor), 1.2, CoerceLineHeight);

    public static readonly DependencyProperty LetterSpacingFactorProperty = Register<double>(
        nameof(LetterSpacingFactor), 0, CoerceLetterSpacing);

    public static readonly DependencyProperty TextAlignmentProperty = Register<TextAlignment>(
        nameof(TextAlignment), TextAlignment.Center, CoerceAlignment);

    /// <summary>Verilirse yazı en çok bu boyutla çizilir; kutuya sığmazsa küçültülür.</summary>
    public static readonly DependencyProperty FixedFontSizeProperty = Register<double>(
        nameof(FixedFontSize), 0, CoerceFontSize);

    /// <summary>Boyut hesaplanırken yazının en az bu sayıda satır tutacağı varsayılır.</summary>
    public static readonly DependencyProperty MinLinesProperty = Register<int>(
        nameof(MinLines), 1, CoerceMinLines);

    public static readonly DependencyProperty PaddingTopProperty = Register<double>(
        nameof(PaddingTop), 24, CoercePadding);

    public static readonly DependencyProperty PaddingRightProperty = Register<double>(
        nameof(PaddingRight), 24, CoercePadding);

    public static readonly DependencyProperty PaddingBottomProperty = Register<double>(
        nameof(PaddingBottom), 24, CoercePadding);

    public static readonly DependencyProperty PaddingLeftProperty = Register<double>(
        nameof(PaddingLeft), 24, CoercePadding);

    /// <summary>
    /// Registered directly rather than through Register because it needs the OnShadowChanged
    /// callback. The coerce lambda clamps finite values to 0..WidgetStyle.MaxShadowDepth and turns
    /// NaN or infinity into 0, which removes the shadow.
    /// </summary>
    public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register(
        nameof(ShadowDepth), typeof(double), typeof(StyledTextBlock),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            OnShadowChanged, (_, value) => Within(value, 0, 0, WidgetStyle.MaxShadowDepth)));

    public double FixedFontSize
    {
        get => (double)GetValue(FixedFontSizeProperty);
        set => SetValue(FixedFontSizeProperty, value);
    }

    public int MinLines
    {
        get => (int)GetValue(MinLinesProperty);
        set => SetValue(MinLinesProperty, value);
    }

    public double PaddingTop { get => (double)GetValue(PaddingTopProperty); set => SetValue(PaddingTopProperty, value); }
    public double PaddingRight { get => (double)GetValue(PaddingRightProperty); set => SetValue(PaddingRightProperty, value); }
    public double PaddingBottom { get => (double)GetValue(PaddingBottomProperty); set => SetValue(PaddingBottomProperty, value); }
    public double PaddingLeft { get => (double)GetValue(PaddingLeftProperty); set => SetValue(PaddingLeftProperty, value); }

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string FontFamilyName { get => (string)GetValue(FontFamilyNameProperty); set => SetValue(FontFamilyNameProperty, value); }
    public int FontWeightValue { get => (int)GetValue(FontWeightValueProperty); set => SetValue(FontWeightValueProperty, value); }
    public bool IsItalic { get => (bool)GetValue(IsItalicProperty); set => SetValue(IsItalicProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    public double TextOpacity { get => (double)GetValue(TextOpacityProperty); set => SetValue(TextOpacityProperty, value); }
    public Brush? Outline { get => (Brush?)GetValue(OutlineProperty); set => SetValue(OutlineProperty, value); }
    public double OutlinePercent { get => (double)GetValue(OutlinePercentProperty); set => SetValue(OutlinePercentProperty, value); }
    public double LineHeightFactor { get => (double)GetValue(LineHeightFactorProperty); set => SetValue(LineHeightFactorProperty, value); }
    public double LetterSpacingFactor { get => (double)GetValue(LetterSpacingFactorProperty); set => SetValue(LetterSpacingFactorProperty, value); }
    public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
    public double ShadowDepth { get => (double)GetValue(ShadowDepthProperty); set => SetValue(ShadowDepthProperty, value); }

    /// <inheritdoc/>
    protected override void OnRender(DrawingContext drawingContext)
    {
        ArgumentNullException.ThrowIfNull(drawingContext);
        base.OnRender(drawingContext);

        // Nothing is drawn for empty text or for an element one pixel or less wide or high, so the
        // sizing code below never sees a zero extent.
        if (string.IsNullOrEmpty(Text) || ActualWidth <= 1 || ActualHeight <= 1)
        {
            return;
        }

        // Padding is shrunk per axis rather than subtracted as given, so large padding on a small
        // element still leaves room for text.
        var (left, right) = Fit(PaddingLeft, PaddingRight, ActualWidth);
        var (top, bottom) = Fit(PaddingTop, PaddingBottom, ActualHeight);

        // The floor of 1 keeps the width and height passed to the measurer positive even when the
        // padding eats the whole extent.
        var availableWidth = Math.Max(1, ActualWidth - left - right);
        var availableHeight = Math.Max(1, ActualHeight - top - bottom);
        var typeface = new Typeface(
            new FontFamily(string.IsNullOrWhiteSpace(FontFamilyName) ? "Segoe UI" : FontFamilyName),
            IsItalic ? System.Windows.FontStyles.Italic : FontStyles.Normal,
            FontWeight.FromOpenTypeWeight(Math.Clamp(FontWeightValue, WidgetStyle.MinFontWeight, WidgetStyle.MaxFontWeight)),
            FontStretches.Normal);

        // CoerceFontSize leaves FixedFontSize either at 0 or at MinimumFontSize and above, so 0
        // means no fixed size. The fixed path measures Text as it is, and only the fitted path
        // pads it to MinLines.
        var fontSize = FixedFontSize >= MinimumFontSize
            ? TextFit.AtMost(Measurer(Text, typeface, availableWidth), availableWidth, availableHeight, FixedFontSize)
            : FitFontSize(typeface, availableWidth, availableHeight);

        var fill = Fill ?? Brushes.White;
        // The outline width scales with the font size. For example, size 40 with OutlinePercent 6
        // gives a 2.4 pen, while size 10 gives 0.6, which is raised to 1. A null Outline,
        // including any non-solid brush after coercion, means no pen.
        Pen? pen = Outline is { } outline
            ? new Pen(outline, Math.Max(1, fontSize * OutlinePercent / 100)) : null;
        // A frozen pen can no longer be changed, so the same instance can be shared by every glyph
        // geometry drawn below.
        pen?.Freeze();

        // The try/finally pairs PushOpacity with Pop, so the drawing context stack stays balanced
        // even if drawing throws.
        drawingContext.PushOpacity(Math.Clamp(TextOpacity, 0, 1));
        try
        {
            // A spacing factor within 0.001 of zero counts as none, and the whole text is laid out
            // as one FormattedText. Otherwise each character is placed by hand.
            if (Math.Abs(LetterSpacingFactor) < 0.001)
            {
                DrawFlowed(drawingContext, typeface, fontSize, fill, pen, left, top, availableWidth, availableHeight);
            }
            else
            {
                DrawSpaced(drawingContext, typeface, fontSize, fill, pen, left, top, availableWidth, availableHeight);
            }
        }
        finally
        {
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// All properties made through this helper use AffectsRender and no change callback, so any
    /// change only schedules OnRender again.
    /// </summary>
    private static DependencyProperty Register<T>(string name, T defaultValue, CoerceValueCallback coerce)
        => DependencyProperty.Register(name, typeof(T), typeof(StyledTextBlock),
            new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender, null, coerce));

    /// <summary>
    /// A non-string value becomes the empty string. Strings pass through TextBounds.Cut with a
    /// limit of 4000.
    /// </summary>
    private static object CoerceText(DependencyObject _, object value)
        => value is string text ? TextBounds.Cut(text, 4000) : string.Empty;

    /// <summary>
    /// The trimmed name is kept only if WidgetStyle.IsSafeFontFamily accepts it. Any other value
    /// falls back to the default style's family.
    /// </summary>
    private static object CoerceFamily(DependencyObject _, object value)
        => value is string family && WidgetStyle.IsSafeFontFamily(family.Trim())
            ? family.Trim() : WidgetStyle.Default.FontFamily;

    /// <summary>
    /// Only a boxed true stays true; null or any other object becomes false.
    /// </summary>
    private static object CoerceItalic(DependencyObject _, object value) => value is true;

    /// <summary>
    /// Only solid colour brushes are kept. A gradient, an image brush or null becomes white.
    /// </summary>
    private static object CoerceFill(DependencyObject _, object value) => value as SolidColorBrush ?? Brushes.White;

    private static object CoerceOutlineBrush(DependencyObject _, object value) => value as SolidColorBrush;

    /// <summary>
    /// A non-int value takes the default style's weight before clamping, so the stored weight
    /// always lies in the MinFontWeight..MaxFontWeight range.
    /// </summary>
    private static object CoerceWeight(DependencyObject _, object value) => Math.Clamp(value is int weight ? weight : WidgetStyle.Default.FontWeight, WidgetStyle.MinFontWeight, WidgetStyle.MaxFontWeight);

    private static object CoerceOpacity(DependencyObject _, object value) => Within(value, 1, 0, 1);

    private static object CoerceOutline(DependencyObject _, object value) => Within(value, WidgetStyle.DefaultOutlineWidth, WidgetStyle.MinOutlineWidth, WidgetStyle.MaxOutlineWidth);

    private static object CoerceLineHeight(DependencyObject _, object value) => Within(value, WidgetStyle.Default.LineHeight, WidgetStyle.MinLineHeight, WidgetStyle.MaxLineHeight);

    private static object CoerceLetterSpacing(DependencyObject _, object value) => Within(value, 0, WidgetStyle.MinLetterSpacing, WidgetStyle.MaxLetterSpacing);

    private static object CoercePadding(DependencyObject _, object value) => Within(value, 0, 0, WidgetStyle.MaxPadding);

    private static object CoerceAlignment(DependencyObject _, object value)
        => value is TextAlignment alignment && Enum.IsDefined(alignment)
            ? alignment : TextAlignment.Center;

    /// <summary>
    /// A non-int value becomes 1. For example, 0 becomes 1 and 20 becomes MaxMinLines (12).
    /// </summary>
    private static object CoerceMinLines(DependencyObject _, object value)
        => Math.Clamp(value is int lines ? lines : 1, 1, MaxMinLines);

    /// <summary>
    /// Sizes that are not finite or fall below MinimumFontSize collapse to 0, which OnRender reads
    /// as no fixed size. Larger sizes are capped at WidgetStyle.MaxFontSize.
    /// </summary>
    private static object CoerceFontSize(DependencyObject _, object value)
        => value is double size && double.IsFinite(size) && size >= MinimumFontSize
            ? Math.Min(size, WidgetStyle.MaxFontSize) : 0d;

    /// <summary>
    /// Shared clamp for double properties. For example, 5 with range 0..1 gives 1, while NaN,
    /// infinity or a non-double gives the fallback unclamped.
    /// </summary>
    private static double Within(object value, double fallback, double min, double max)
    {
        if (value is double parsed && double.IsFinite(parsed))
        {
            return Math.Clamp(parsed, min, max);
        }

        return fallback;
    }

    /// <summary>
    /// The shadow is an Effect on the whole element, not part of OnRender. A depth of 0 clears it,
    /// and a positive depth builds a new frozen black shadow.
    /// </summary>
    private static void OnShadowChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        var block = (StyledTextBlock)element;
        var depth = (double)e.NewValue;
        if (depth <= 0)
        {
            block.Effect = null;
            return;
        }

        // Blur follows depth but never goes below 2. Depth 4 gives max(2, 3.6) = 3.6, and depth 1
        // gives 2. Direction 315 puts the shadow down and to the right.
        var effect = new System.Windows.Media.Effects.DropShadowEffect
        {
            ShadowDepth = depth,
            BlurRadius = Math.Max(2, depth * 0.9),
            Direction = 315,
            Opacity = 0.75,
            Color = Colors.Black
        };
        effect.Freeze();
        block.Effect = effect;
    }

    private FormattedText Format(string text, Typeface typeface, double fontSize, double maxWidth)
    {
        // The white foreground here is only a placeholder. Drawing either replaces it with
        // SetForegroundBrush or uses the geometry with the fill brush.
        var formatted = new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            Brushes.White,
            VisualTreeHelper.GetDpi(this).PixelsPerDip)
        {
            TextAlignment = TextAlignment,
            LineHeight = Math.Max(1, fontSize * Math.Clamp(LineHeightFactor, WidgetStyle.MinLineHeight, WidgetStyle.MaxLineHeight)),
            Trimming = TextTrimming.None
        };

        // An infinite or non-positive width leaves MaxTextWidth unset, so the text does not wrap.
        // Single glyphs are measured and drawn this way.
        if (double.IsFinite(maxWidth) && maxWidth > 0)
        {
            formatted.MaxTextWidth = maxWidth;
        }

        return formatted;
    }

    /// <summary>İki kenarın dolgusu, toplamları <paramref name="extent"/>'ten en az <see cref="MinimumDrawArea"/>
    /// kadar yer bırakacak biçimde oranıyla birlikte küçültülür.</summary>
    private static (double Low, double High) Fit(double near, double far, double extent)
    {
        near = double.IsNaN(near) ? 0 : Math.Max(0, near);
        far = double.IsNaN(far) ? 0 : Math.Max(0, far);
        // Example: padding 24 and 24 on an extent of 40 allows 32 of the total 48. The scale is
        // 32/48, which gives 16 and 16 and leaves 8 for drawing. On an extent of 100 the padding
        // is kept. On an extent below 8 both sides become 0.
        var allowed = Math.Max(0, extent - MinimumDrawArea);
        var total = near + far;
        if (total <= allowed || total <= 0)
        {
            return (near, far);
        }

        var scale = allowed / total;
        return (near * scale, far * scale);
    }

    /// <summary>
    /// TextFit.Largest gets a function that maps a font size to the measured width and height. The
    /// text is first padded to MinLines, so the chosen size also leaves room for those lines.
    /// </summary>
    private double FitFontSize(Typeface typeface, double availableWidth, double availableHeight)
    {
        return TextFit.Largest(
            Measurer(Padded(Text, MinLines), typeface, availableWidth), availableWidth, availableHeight);
    }

    /// <summary>
    /// Returns a closure that measures the given text at any font size. The letter-spacing test
    /// matches OnRender, so the size is checked against the same layout that is later drawn.
    /// </summary>
    private Func<double, (double Width, double Height)> Measurer(
        string measured, Typeface typeface, double availableWidth)
    {
        if (Math.Abs(LetterSpacingFactor) >= 0.001)
        {
            var lineHeightFactor = Math.Clamp(LineHeightFactor, WidgetStyle.MinLineHeight, WidgetStyle.MaxLineHeight);
            var letterSpacing = LetterSpacingFactor;
            // Spacing and line height scale with the candidate size, and rows are wrapped by
            // per-character widths, the same way DrawSpaced does.
            return size =>
            {
                var spacing = size * letterSpacing;
                var metrics = SpacedText.Measure(
                    SpacedText.Wrap(measured, character => GlyphWidth(character, typeface, size), spacing, availableWidth),
                    spacing, size * lineHeightFactor);

                return metrics;
            };
        }

        return size =>
        {
            var text = Format(measured, typeface, size, availableWidth);
            // Uses the width including trailing whitespace, so trailing spaces count toward the
            // fit.
            return (text.WidthIncludingTrailingWhitespace, text.Height);
        };
    }

    /// <summary>
    /// Appends lines until the text holds the requested count; each added line carries a single
    /// space. Example: "A\nB" with 4 lines has 2 lines, so "\n " is appended twice. Text with at
    /// least that many lines is returned unchanged.
    /// </summary>
    private static string Padded(string text, int lines)
    {
        if (lines <= 1 || string.IsNullOrEmpty(text))
        {
            return text;
        }

        var existing = text.Split('\n').Length;
        return existing >= lines ? text : text + string.Concat(Enumerable.Repeat("\n ", lines - existing));
    }

    private void DrawFlowed(DrawingContext context, Typeface typeface, double fontSize, Brush fill, Pen? pen, double left, double top, double availableWidth, double availableHeight)
    {
        var text = Format(Text, typeface, fontSize, availableWidth);
        // The text is centred vertically, but when it is taller than the space the offset stays at
        // top and the overflow runs downward. Example: height 100 and text 60 gives top + 20.
        var offsetY = top + Math.Max(0, (availableHeight - text.Height) / 2);
        var origin = new Point(left, offsetY);
        // Without a pen the text is drawn directly. With a pen it is turned into geometry so that
        // the fill and the outline are both painted from one shape.
        if (pen is null)
        {
            text.SetForegroundBrush(fill);
            context.DrawText(text, origin);
            return;
        }

        var geometry = text.BuildGeometry(origin);
        geometry.Freeze();
        context.DrawGeometry(fill, pen, geometry);
    }

    private void DrawSpaced(DrawingContext context, Typeface typeface, double fontSize, Brush fill, Pen? pen, double left, double top, double availableWidth, double availableHeight)
    {
        var spacing = fontSize * LetterSpacingFactor;
        // Rows come from SpacedText.Wrap using per-character widths at the final size, and the
        // same call is used when measuring.
        var rows = SpacedText.Wrap(Text, character => GlyphWidth(character, typeface, fontSize), spacing, availableWidth);
        var lineHeight = fontSize * Math.Clamp(LineHeightFactor, WidgetStyle.MinLineHeight, WidgetStyle.MaxLineHeight);
        var stripHeight = rows.Count * lineHeight;
        var offsetY = top + Math.Max(0, (availableHeight - stripHeight) / 2);
        foreach (var row in rows)
        {
            // Each glyph adds its width plus one spacing step, so the row width also counts the
            // step after the last character.
            var rowWidth = row.Sum(glyph => glyph.Width + spacing);
            // Centred rows never start left of the padding; example: width 200 and a row of 150
            // starts at left + 25. Justify and Left both start at left.
            var offsetX = TextAlignment switch
            {
                TextAlignment.Right => left + availableWidth - rowWidth,
                TextAlignment.Center => left + Math.Max(0, (availableWidth - rowWidth) / 2),
                _ => left
            };

            foreach (var (character, width) in row)
            {
                var glyph = Format(character, typeface, fontSize, double.PositiveInfinity);
                // Each glyph is its own text object, so alignment is forced to Left to keep it at
                // the computed point instead of applying the block's alignment to a single
                // character.
                glyph.TextAlignment = TextAlignment.Left;
                var point = new Point(offsetX, offsetY);
                if (pen is null)
                {
                    glyph.SetForegroundBrush(fill);
                    context.DrawText(glyph, point);
                }
                else
                {
                    var geometry = glyph.BuildGeometry(point);
                    geometry.Freeze();
                    context.DrawGeometry(fill, pen, geometry);
                }

                // The pen moves by the measured width plus spacing, matching the row width used
                // for alignment.
                offsetX += width + spacing;
            }

            offsetY += lineHeight;
        }
    }

    /// <summary>
    /// Measured with no width limit so a single character never wraps, and with trailing whitespace
    /// so a space has a real width.
    /// </summary>
    private double GlyphWidth(char character, Typeface typeface, double fontSize)
        => Format(character.ToString(), typeface, fontSize, double.PositiveInfinity).WidthIncludingTrailingWhitespace;
}
