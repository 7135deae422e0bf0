using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Miletec.Features.Shared.Controls;

/// <summary>
/// A two-bar peak level meter.
/// </summary>
/// <remarks>
/// Each bar is green below 70%, gold to 90% and red above. Without
/// <see cref="HasSound"/> the meter shows no level and is dimmed to half: a meter
/// reading silence is indistinguishable from one that is not hooked up.
/// </remarks>
public sealed class LevelMeter : FrameworkElement
{
    /// <summary>Carries <see cref="Left"/>.</summary>
    public static readonly DependencyProperty LeftProperty = Register(nameof(Left), 0d);

    /// <summary>Carries <see cref="Right"/>.</summary>
    public static readonly DependencyProperty RightProperty = Register(nameof(Right), 0d);

    /// <summary>Carries <see cref="HasSound"/>.</summary>
    public static readonly DependencyProperty HasSoundProperty = Register(nameof(HasSound), false);

    /// <summary>Carries <see cref="Orientation"/>.</summary>
    public static readonly DependencyProperty OrientationProperty =
        Register(nameof(Orientation), Orientation.Vertical);

    private const double GoldFrom = 0.7;
    private const double RedFrom = 0.9;

    private static readonly Brush Track = Frozen("#2A2F5E");
    private static readonly Brush Green = Frozen("#3FB950");
    private static readonly Brush Gold = Frozen("#FFB503");
    private static readonly Brush Red = Frozen("#F85149");

    /// <summary>Gets or sets the left channel level, from 0 to 1.</summary>
    public double Left { get => (double)GetValue(LeftProperty); set => SetValue(LeftProperty, value); }

    /// <summary>Gets or sets the right channel level, from 0 to 1.</summary>
    public double Right { get => (double)GetValue(RightProperty); set => SetValue(RightProperty, value); }

    /// <summary>Gets or sets a value indicating whether the engine has confirmed capture.</summary>
    public bool HasSound { get => (bool)GetValue(HasSoundProperty); set => SetValue(HasSoundProperty, value); }

    /// <summary>Gets or sets the direction in which the bars grow.</summary>
    public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

    /// <inheritdoc />
    protected override void OnRender(DrawingContext drawingContext)
    {
        ArgumentNullException.ThrowIfNull(drawingContext);

        var width = ActualWidth;
        var height = ActualHeight;
        if (width < 2d || height < 2d) return;

        var vertical = Orientation == Orientation.Vertical;
        var across = vertical ? width : height;
        var along = vertical ? height : width;
        var gap = Math.Max(1d, across * 0.2);
        var bar = Math.Max(1d, (across - gap) / 2d);

        drawingContext.PushOpacity(HasSound ? 1d : 0.5);
        double[] levels = [HasSound ? Left : 0d, HasSound ? Right : 0d];
        for (var channel = 0; channel < 2; channel++)
        {
            var offset = channel * (bar + gap);
            drawingContext.DrawRectangle(Track, null, Box(vertical, offset, bar, 0d, along, along));
            var level = Math.Clamp(double.IsFinite(levels[channel]) ? levels[channel] : 0d, 0d, 1d);
            Band(drawingContext, vertical, offset, bar, along, 0d, Math.Min(level, GoldFrom), Green);
            Band(drawingContext, vertical, offset, bar, along, GoldFrom, Math.Min(level, RedFrom), Gold);
            Band(drawingContext, vertical, offset, bar, along, RedFrom, level, Red);
        }
        drawingContext.Pop();
    }

    private static void Band(
        DrawingContext context, bool vertical, double offset, double bar, double along,
        double from, double to, Brush brush)
    {
        if (to <= from) return;
        context.DrawRectangle(brush, null, Box(vertical, offset, bar, from * along, (to - from) * along, along));
    }

    private static Rect Box(bool vertical, double offset, double bar, double start, double length, double along) =>
        vertical
            ? new Rect(offset, along - start - length, bar, length)
            : new Rect(start, offset, length, bar);

    private static DependencyProperty Register<T>(string name, T fallback) => DependencyProperty.Register(
        name, typeof(T), typeof(LevelMeter),
        new FrameworkPropertyMetadata(fallback, FrameworkPropertyMetadataOptions.AffectsRender));

    private static SolidColorBrush Frozen(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}
