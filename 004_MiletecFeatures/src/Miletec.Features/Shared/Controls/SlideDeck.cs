/*
 * Slides two templated parts sideways so that one or the other fills the control. OnApplyTemplate
 * gives each part its own TranslateTransform, and Settle places both from IsSecondaryVisible and
 * the current width, offsetting the hidden part by one full width. Changing IsSecondaryVisible
 * animates the move over SlideDuration. A resize or a new template snaps the parts into place
 * instead. Only the part on screen takes hit tests.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Miletec.Features.Shared.Controls;

[TemplatePart(Name = PrimaryPartName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = SecondaryPartName, Type = typeof(FrameworkElement))]
public sealed class SlideDeck : Control
{
    public static readonly DependencyProperty PrimaryContentProperty =
        DependencyProperty.Register(nameof(PrimaryContent), typeof(object), typeof(SlideDeck),
            new PropertyMetadata(null));

    public static readonly DependencyProperty SecondaryContentProperty =
        DependencyProperty.Register(nameof(SecondaryContent), typeof(object), typeof(SlideDeck),
            new PropertyMetadata(null));

    public static readonly DependencyProperty IsSecondaryVisibleProperty =
        DependencyProperty.Register(nameof(IsSecondaryVisible), typeof(bool), typeof(SlideDeck),
            new PropertyMetadata(false, OnIsSecondaryVisibleChanged));

    public static readonly DependencyProperty SlideDurationProperty =
        DependencyProperty.Register(nameof(SlideDuration), typeof(Duration), typeof(SlideDeck),
            new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(220))));

    private const string PrimaryPartName = "PART_Primary";
    private const string SecondaryPartName = "PART_Secondary";
    private TranslateTransform? _primaryTransform;
    private TranslateTransform? _secondaryTransform;
    private FrameworkElement? _primary;
    private FrameworkElement? _secondary;

    static SlideDeck() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SlideDeck), new FrameworkPropertyMetadata(typeof(SlideDeck)));

    public SlideDeck()
    {
        // A resize in the middle of a slide ends the slide at once at the new width, so no
        // animation is left heading for offsets that the old width set.
        SizeChanged += (_, _) => Settle(animate: false);
    }

    public object? PrimaryContent
    {
        get => GetValue(PrimaryContentProperty);
        set => SetValue(PrimaryContentProperty, value);
    }

    public object? SecondaryContent
    {
        get => GetValue(SecondaryContentProperty);
        set => SetValue(SecondaryContentProperty, value);
    }

    public bool IsSecondaryVisible
    {
        get => (bool)GetValue(IsSecondaryVisibleProperty);
        set => SetValue(IsSecondaryVisibleProperty, value);
    }

    public Duration SlideDuration
    {
        get => (Duration)GetValue(SlideDurationProperty);
        set => SetValue(SlideDurationProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _primary = GetTemplateChild(PrimaryPartName) as FrameworkElement;
        _secondary = GetTemplateChild(SecondaryPartName) as FrameworkElement;
        _primaryTransform = new TranslateTransform();
        _secondaryTransform = new TranslateTransform();

        if (_primary is not null)
            _primary.RenderTransform = _primaryTransform;
        if (_secondary is not null)
            _secondary.RenderTransform = _secondaryTransform;

        Settle(animate: false);
    }

    private static void OnIsSecondaryVisibleChanged(DependencyObject element, DependencyPropertyChangedEventArgs e) =>
        ((SlideDeck)element).Settle(animate: true);

    private void Settle(bool animate)
    {
        // Before a template is applied there is nothing to move. Changes made before then are
        // placed by the Settle call at the end of OnApplyTemplate.
        if (_primaryTransform is null || _secondaryTransform is null)
            return;

        // A width that is not above zero, NaN included, counts as zero. For example, at width 400
        // with the secondary shown, primary goes to -400 and secondary to 0; when it is hidden,
        // secondary sits at 400, just past the right edge.
        var width = ActualWidth > 0 ? ActualWidth : 0;
        var primaryX = IsSecondaryVisible ? -width : 0;
        var secondaryX = IsSecondaryVisible ? 0 : width;

        if (_primary is not null)
            _primary.IsHitTestVisible = !IsSecondaryVisible;
        if (_secondary is not null)
            _secondary.IsHitTestVisible = IsSecondaryVisible;

        // With no width there is no distance to animate over. Each held animation is removed
        // before X is set, because an animation that holds its end value would otherwise keep
        // overriding the local value.
        if (!animate || width <= 0)
        {
            _primaryTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _secondaryTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _primaryTransform.X = primaryX;
            _secondaryTransform.X = secondaryX;
            return;
        }

        Animate(_primaryTransform, primaryX);
        Animate(_secondaryTransform, secondaryX);
    }

    private void Animate(TranslateTransform transform, double target)
    {
        var animation = new DoubleAnimation(target, SlideDuration)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut },
            FillBehavior = FillBehavior.HoldEnd
        };

        // With no From value the slide starts wherever X is now, so reversing mid-slide turns back
        // smoothly. HoldEnd keeps the target after the slide finishes.
        transform.BeginAnimation(TranslateTransform.XProperty, animation);
    }
}
