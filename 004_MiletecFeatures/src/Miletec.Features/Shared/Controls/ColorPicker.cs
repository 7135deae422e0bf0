using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Miletec.Core.Screens;

namespace Miletec.Features.Shared.Controls;

/// <summary>
/// Picks a colour from the palette or by typing its hex.
/// </summary>
/// <remarks>
/// A neutral ramp and five hue ramps give the spread; <see cref="SelectedColor"/>
/// being text is what lets any other hex exist beside them. Null means no colour
/// and is offered only where <see cref="AllowNone"/> is set.
/// </remarks>
[TemplatePart(Name = PalettePartName, Type = typeof(ItemsControl))]
[TemplatePart(Name = NonePartName, Type = typeof(ButtonBase))]
[TemplatePart(Name = HexPartName, Type = typeof(TextBox))]
[TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
public sealed class ColorPicker : Control
{
    /// <summary>Carries <see cref="SelectedColor"/>.</summary>
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(
            nameof(SelectedColor), typeof(string), typeof(ColorPicker), new FrameworkPropertyMetadata(
                "#FFFFFF", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedColorChanged));

    /// <summary>Carries <see cref="AllowNone"/>.</summary>
    public static readonly DependencyProperty AllowNoneProperty = DependencyProperty.Register(
        nameof(AllowNone), typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));

    /// <summary>Carries <see cref="NoneLabel"/>.</summary>
    public static readonly DependencyProperty NoneLabelProperty = DependencyProperty.Register(
        nameof(NoneLabel), typeof(string), typeof(ColorPicker), new PropertyMetadata("None"));

    /// <summary>Carries <see cref="IsOpen"/>.</summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(ColorPicker),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>The 36-colour palette: neutrals, amber, red, green, blue, violet.</summary>
    public static IReadOnlyList<string> Palette { get; } =
    [
        "#FFFFFF", "#E6E6E6", "#BFBFBF", "#808080", "#404040", "#000000",
        "#FFF4CC", "#FFD166", "#E0A458", "#C68B41", "#8A5A20", "#4A2F10",
        "#FFD6D6", "#F97066", "#E5484D", "#B42318", "#7A0F16", "#3F0709",
        "#D7F5E3", "#5BD6A0", "#12B76A", "#0B7A47", "#075132", "#03291A",
        "#D8E6FF", "#84ADFF", "#3B82F6", "#1D4ED8", "#132F70", "#0A1836",
        "#EEDCFF", "#C3A6FF", "#8B5CF6", "#6D28D9", "#3F1D80", "#210E44",
    ];

    private const string PalettePartName = "PART_Palette";
    private const string NonePartName = "PART_None";
    private const string HexPartName = "PART_Hex";
    private const string PopupPartName = "PART_Popup";

    static ColorPicker() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));

    /// <summary>Gets or sets the chosen colour, as a normalised <c>#RRGGBB</c>, or null for none.</summary>
    public string? SelectedColor
    {
        get => (string?)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the swatch area offers <see cref="NoneLabel"/>.</summary>
    public bool AllowNone
    {
        get => (bool)GetValue(AllowNoneProperty);
        set => SetValue(AllowNoneProperty, value);
    }

    /// <summary>Gets or sets the label shown where null is allowed.</summary>
    public string NoneLabel
    {
        get => (string)GetValue(NoneLabelProperty);
        set => SetValue(NoneLabelProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the palette is shown.</summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer() => new ColorPickerAutomationPeer(this);

    /// <inheritdoc />
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild(PalettePartName) is ItemsControl swatches)
        {
            swatches.ItemsSource = Palette;
            swatches.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnSwatchClicked));
        }
        if (GetTemplateChild(NonePartName) is ButtonBase none) none.Click += OnNoneClicked;
        if (GetTemplateChild(HexPartName) is TextBox hex)
        {
            hex.LostFocus += OnHexCommitted;
            hex.KeyDown += (sender, e) => { if (e.Key == Key.Enter) OnHexCommitted(sender, e); };
        }
    }

    private static void OnSelectedColorChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        var picker = (ColorPicker)element;
        if (e.NewValue is string { } hex && !HexColor.IsValid(hex)) picker.SelectedColor = HexColor.Normalize(hex);
    }

    private void OnSwatchClicked(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is FrameworkElement { DataContext: string swatch })
        {
            SelectedColor = swatch;
            IsOpen = false;
        }
    }

    private void OnNoneClicked(object sender, RoutedEventArgs e)
    {
        if (AllowNone) SelectedColor = null;
        IsOpen = false;
    }

    private void OnHexCommitted(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox box && HexColor.TryNormalize(box.Text, out var normalized))
            SelectedColor = normalized;
    }
}

/// <summary>Keeps a colour picker drivable by screen readers.</summary>
internal sealed class ColorPickerAutomationPeer(ColorPicker owner)
    : FrameworkElementAutomationPeer(owner), IExpandCollapseProvider, IValueProvider
{
    /// <inheritdoc />
    public ExpandCollapseState ExpandCollapseState =>
        Picker.IsOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

    /// <inheritdoc />
    public bool IsReadOnly => false;

    /// <inheritdoc />
    public string Value => Picker.SelectedColor ?? Picker.NoneLabel;

    private ColorPicker Picker => (ColorPicker)Owner;

    /// <inheritdoc />
    public void Expand() => Picker.IsOpen = true;

    /// <inheritdoc />
    public void Collapse() => Picker.IsOpen = false;

    /// <inheritdoc />
    public void SetValue(string value) => Picker.SelectedColor = value;

    /// <inheritdoc />
    public override object? GetPattern(PatternInterface patternInterface) =>
        patternInterface is PatternInterface.ExpandCollapse or PatternInterface.Value
            ? this : base.GetPattern(patternInterface);

    /// <inheritdoc />
    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ComboBox;

    /// <inheritdoc />
    protected override bool IsControlElementCore() => true;

    /// <inheritdoc />
    protected override string GetClassNameCore() => nameof(ColorPicker);

    /// <inheritdoc />
    protected override string GetNameCore() => base.GetNameCore() is { Length: > 0 } name ? name : Value;
}
