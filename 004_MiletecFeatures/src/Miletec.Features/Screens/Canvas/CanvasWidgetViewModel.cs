using System;
using System.Collections.Generic;
using Miletec.Core.Backgrounds;
using Miletec.Core.Capture;
using Miletec.Core.Output;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Miletec.Features.Screens.Canvas;

/// <summary>
/// Um widget do ecrã, posto sobre a tela para ser arrastado e ajustado.
/// </summary>
public sealed partial class CanvasWidgetViewModel : ObservableObject
{
    private bool _loading;

    [ObservableProperty]
    private double _x;

    [ObservableProperty]
    private double _y;

    [ObservableProperty]
    private double _width;

    [ObservableProperty]
    private double _height;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isShownOnCanvas = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayText))]
    private string _previewText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayText))]
    private WidgetStyle _style;

    [ObservableProperty]
    private string _fontFamily;

    [ObservableProperty]
    private int _fontWeight;

    [ObservableProperty]
    private bool _isItalic;

    [ObservableProperty]
    private string _textColor;

    [ObservableProperty]
    private double _textOpacity;

    [ObservableProperty]
    private string _backgroundColor;

    [ObservableProperty]
    private double _backgroundOpacity;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOutline))]
    private string? _outlineColor;

    [ObservableProperty]
    private double _outlineWidth;

    [ObservableProperty]
    private double _shadowDepth;

    [ObservableProperty]
    private TextCapitalization _capitalization;

    [ObservableProperty]
    private double _lineHeight;

    [ObservableProperty]
    private double _letterSpacing;

    [ObservableProperty]
    private WidgetTextAlignment _alignment;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOwnFontSize))]
    [NotifyPropertyChangedFor(nameof(FontSizeLabel))]
    private double _fontSize;

    [ObservableProperty]
    private double _paddingTop;

    [ObservableProperty]
    private double _paddingRight;

    [ObservableProperty]
    private double _paddingBottom;

    [ObservableProperty]
    private double _paddingLeft;

    [ObservableProperty]
    private bool _usesBackground;

    [ObservableProperty]
    private BackgroundFit _backgroundFit;

    /// <summary>
    /// A background painted over the stage — its path, and which <b>kind</b> it is.
    /// </summary>
    [ObservableProperty]
    private string? _backgroundPath;

    [ObservableProperty]
    private bool _backgroundIsImage;

    [ObservableProperty]
    private bool _backgroundIsVideo;

    [ObservableProperty]
    private string? _backgroundImagePath;

    [ObservableProperty]
    private string? _backgroundVideoPath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NdiSizeLabel))]
    private NdiQuality _ndiQuality;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsActive))]
    [NotifyPropertyChangedFor(nameof(NdiStateLabel))]
    private bool _ndiEnabled;

    [ObservableProperty]
    private bool _ndiTransparent;

    [ObservableProperty]
    private bool _ndiMediaAudio;

    [ObservableProperty]
    private bool _mediaAudio;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CameraStateLabel))]
    private string _cameraVideoDevice;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CameraStateLabel))]
    private string _cameraAudioDevice;

    [ObservableProperty]
    private bool _cameraVideo = true;

    [ObservableProperty]
    private bool _cameraAudio;

    [ObservableProperty]
    private BackgroundFit _cameraFit = BackgroundFit.Crop;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CameraStateLabel))]
    private bool? _cameraReceiving;

    /// <summary>
    /// The constructor writes backing fields, not properties. No change hook runs, so there is no
    /// rebuild and no event while the object is built.
    /// </summary>
    public CanvasWidgetViewModel(ScreenWidget widget, int canvasWidth, int canvasHeight)
    {
        ArgumentNullException.ThrowIfNull(widget);
        Id          = widget.Id;
        Kind        = widget.Kind;
        DisplayName = WidgetNames.Name(widget.Kind);
        CanvasWidth  = canvasWidth;
        CanvasHeight = canvasHeight;
        _previewText = WidgetNames.Sample(widget.Kind);
        // The stored style is normalized first, so every separate style value starts from the
        // cleaned style.
        _style             = widget.Style.Normalize();
        _fontFamily        = _style.FontFamily;
        _fontWeight        = _style.FontWeight;
        _isItalic          = _style.IsItalic;
        _textColor         = _style.TextColor;
        _textOpacity       = _style.TextOpacity;
        _backgroundColor   = _style.BackgroundColor;
        _backgroundOpacity = _style.BackgroundOpacity;
        _outlineColor      = _style.OutlineColor;
        _outlineWidth      = _style.OutlineWidth;
        _shadowDepth       = _style.ShadowDepth;
        _capitalization    = _style.Capitalization;
        _lineHeight        = _style.LineHeight;
        _letterSpacing     = _style.LetterSpacing;
        _alignment         = _style.Alignment;
        _fontSize          = _style.FontSize;
        _paddingTop     = _style.PaddingTop;
        _paddingRight   = _style.PaddingRight;
        _paddingBottom  = _style.PaddingBottom;
        _paddingLeft    = _style.PaddingLeft;
        _usesBackground = widget.UsesBackground;
        _backgroundFit  = widget.BackgroundFit;
        // The quality is normalized only here. A value set later through NdiQuality is kept as
        // given.
        _ndiQuality     = NdiQualities.Normalize(widget.NdiQuality);
        _ndiEnabled     = widget.NdiEnabled;
        _ndiTransparent = widget.NdiTransparent;
        _ndiMediaAudio  = widget.NdiMediaAudio;
        _mediaAudio     = widget.MediaAudio;
        _cameraVideoDevice = widget.CameraVideoDevice;
        _cameraAudioDevice = widget.CameraAudioDevice;
        _cameraVideo       = widget.CameraVideo;
        _cameraAudio       = widget.CameraAudio;
        _cameraFit         = widget.CameraFit;
        // X, Y, Width and Height have no change hooks. Going through the properties here raises
        // only their own notifications.
        Apply(widget.Bounds);
    }

    /// <summary>
    /// A widget's <b>style</b> changed, and nothing <i>else</i> did.
    /// </summary>
    public event EventHandler? StyleChanged;

    /// <summary>
    /// The background under the widget was turned on or off, or its fit changed.
    /// </summary>
    public event EventHandler? BackgroundToggled;

    /// <summary>
    /// The frame sent over the network changed size.
    /// </summary>
    public event EventHandler? NdiQualityChanged;

    /// <summary>
    /// The widget's network output was turned on, or off.
    /// </summary>
    public event EventHandler? NdiEnabledChanged;

    /// <summary>
    /// Whether the network copy is transparent (canal alfa) changed.
    /// </summary>
    public event EventHandler? NdiTransparentChanged;

    /// <summary>
    /// Whether the video's sound goes on the network changed.
    /// </summary>
    public event EventHandler? NdiMediaAudioChanged;

    /// <summary>
    /// Whether the widget's <b>sound</b> plays here, apart from whether it goes
    /// on the network, changed.
    /// </summary>
    public event EventHandler? MediaAudioChanged;

    /// <summary>
    /// The camera being shown changed — the video, the audio, whether either is on,
    /// or how the picture fits.
    /// </summary>
    public event EventHandler? CameraChanged;

    public IReadOnlyList<NdiQuality> NdiQualityOptions { get; } = NdiQualities.All;

    public long Id { get; }
    public WidgetKind Kind { get; }
    public string DisplayName { get; }
    public string AutomationId => $"canvas-{Kind}";
    public bool SupportsBackground => WidgetCatalog.IsDrawn(Kind);
    public int MinLines => WidgetCatalog.MinLines(Kind);

    /// <summary>
    /// Whether this widget is on in <b>either</b> place — drawn on the stage, or on
    /// the network.
    /// </summary>
    public bool IsActive => IsDrawn || NdiEnabled;

    /// <summary>
    /// On or off, on the <i>network</i>, in the inspector's words.
    /// </summary>
    public string NdiStateLabel => NdiEnabled
        ? Text.Get(nameof(Strings.Screens_NdiOn))
        : Text.Get(nameof(Strings.Screens_NdiOff));

    /// <summary>
    /// Whether the widget is <b>drawn</b> onto the stage.
    /// </summary>
    public bool IsDrawn => WidgetCatalog.IsDrawn(Kind);

    public bool IsNdiOutput => Kind == WidgetKind.NdiOutput;
    public bool IsMedia => WidgetCatalog.IsMedia(Kind);

    /// <summary>A camera — a window on a video device, an audio device, or both.</summary>
    public bool IsCamera => WidgetCatalog.IsCamera(Kind);

    /// <summary>
    /// The chosen video device, as cleaned by <see cref="CameraValidation.Clean"/>.
    /// </summary>
    public string ChosenVideoDevice => CameraValidation.Clean(CameraVideoDevice);
    public string ChosenAudioDevice => CameraValidation.Clean(CameraAudioDevice);

    /// <summary>
    /// The camera figure's standing, in the inspector's own words — including
    /// whether any of it is live.
    /// </summary>
    public string CameraStateLabel
    {
        get
        {
            // A widget that is not a camera shows no camera label.
            if (!IsCamera) return string.Empty;
            // The devices are checked after cleaning. When both are empty, the label says so
            // whatever CameraReceiving holds.
            if (ChosenVideoDevice.Length == 0 && ChosenAudioDevice.Length == 0)
                return Text.Get(nameof(Strings.Camera_NoDevice));
            // Null means nothing is known yet about reception.
            return CameraReceiving switch
            {
                true  => Text.Get(nameof(Strings.Camera_Receiving)),
                false => Text.Get(nameof(Strings.Camera_Silent)),
                null  => Text.Get(nameof(Strings.Camera_Idle)),
            };
        }
    }

    public string NdiSizeLabel
    {
        get
        {
            // Auto has no fixed frame size, so a note is shown instead of a width and height.
            if (NdiQuality == NdiQuality.Auto)
                return Text.Get(nameof(Strings.Screens_NdiAutoNote));
            var (width, height) = NdiQualities.Size(NdiQuality, CanvasWidth, CanvasHeight);
            return Text.Format(nameof(Strings.Screens_SentAt), width, height);
        }
    }

    /// <summary>
    /// The size of the studio, in pixels — where the widget lives.
    /// </summary>
    public int CanvasWidth { get; }
    public int CanvasHeight { get; }

    /// <summary>
    /// The preview text, with the style's capitalização applied.
    /// </summary>
    public string DisplayText => TextCase.Apply(PreviewText, Style.Capitalization);

    /// <summary>
    /// Math.Round rounds halves to even, so an X of 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public WidgetRect Bounds => new(
        (int)Math.Round(X), (int)Math.Round(Y),
        (int)Math.Round(Width), (int)Math.Round(Height));

    public override string ToString() => DisplayName;

    public void Apply(WidgetRect bounds)
    {
        X = bounds.X;
        Y = bounds.Y;
        Width = bounds.Width;
        Height = bounds.Height;
    }

    public bool HasOutline => OutlineColor is not null;

    /// <summary>
    /// Whether the text has a size of its own, rather than fitting the widget.
    /// </summary>
    public bool HasOwnFontSize => FontSize >= WidgetStyle.MinFontSize;

    /// <summary>
    /// <see cref="FontSize"/>, written as the panel says it — or what it does
    /// while it is <i>Fits</i>.
    /// </summary>
    public string FontSizeLabel => HasOwnFontSize
        ? Text.Format(nameof(Strings.Screens_Px), FontSize)
        : Text.Get(nameof(Strings.Screens_FitsWidget));

    /// <summary>
    /// The step is capped at MaxFontSize.
    /// </summary>
    [RelayCommand]
    private void EnlargeText() => FontSize = Math.Min(WidgetStyle.MaxFontSize, Seed() + WidgetStyle.FontSizeStep);

    /// <summary>
    /// The step never goes below MinFontSize, so shrinking never turns a text size into fitting.
    /// </summary>
    [RelayCommand]
    private void ShrinkText() => FontSize = Math.Max(WidgetStyle.MinFontSize, Seed() - WidgetStyle.FontSizeStep);

    [RelayCommand]
    private void FitTextToWidget() => FontSize = WidgetStyle.FitFontSize;

    /// <summary>
    /// The size the <i>+</i> and <i>−</i> buttons step from — the text's own size,
    /// or, while it fits the widget, one taken from the widget's height.
    /// </summary>
    private double Seed()
    {
        // While the text fits the widget, the steps start from half the widget's height, kept
        // within the style's range. For a height of 120 the seed is 60, provided 60 lies within
        // that range.
        if (!HasOwnFontSize)
            return Math.Clamp(Height * 0.5, WidgetStyle.MinFontSize, WidgetStyle.MaxFontSize);
        return FontSize;
    }

    /// <summary>
    /// Raises <see cref="CameraChanged"/>, but only for a camera widget.
    /// </summary>
    private void RaiseCameraChanged()
    {
        // Device and fit changes on a widget that is not a camera still update its properties, but
        // they raise no event.
        if (IsCamera) CameraChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ShowBackground(string? path, BackgroundKind kind)
    {
        // A null path clears the flags first, and the paths after them.
        if (path is null)
        {
            BackgroundIsImage = false;
            BackgroundIsVideo = false;
            BackgroundImagePath = null;
            BackgroundVideoPath = null;
            BackgroundPath = null;
            return;
        }

        var image = kind == BackgroundKind.Image;
        var video = kind == BackgroundKind.Video;
        // The path of the other kind is cleared before BackgroundPath moves. When switching from
        // image to video, no observer ever sees both paths set at once.
        if (!image) BackgroundImagePath = null;
        if (!video) BackgroundVideoPath = null;

        BackgroundPath = path;
        // Setting the path that was just cleared to null again raises nothing, because the value
        // has not changed. For a kind that is neither image nor video, both paths stay null and
        // both flags stay false, while BackgroundPath still holds the path.
        BackgroundImagePath = image ? path : null;
        BackgroundVideoPath = video ? path : null;
        BackgroundIsImage = image;
        BackgroundIsVideo = video;
    }

    private void RebuildStyle()
    {
        // A change made while the style is being rebuilt lands here with the flag set and returns.
        // It does not rebuild again or raise StyleChanged. So a listener that reacts to Style, or
        // to DisplayText, by setting a style property cannot recurse.
        if (_loading) return;
        _loading = true;
        try
        {
            // Style holds the normalized copy. The separate properties keep the values as they
            // were set.
            Style = new WidgetStyle(FontFamily, FontWeight, IsItalic,
                TextColor, TextOpacity, BackgroundColor, BackgroundOpacity,
                OutlineColor, ShadowDepth,
                Capitalization, LineHeight, LetterSpacing, Alignment, FontSize,
                PaddingTop, PaddingRight, PaddingBottom, PaddingLeft, OutlineWidth).Normalize();
        }
        finally { _loading = false; }
        // This is raised after the flag is cleared, once for each outer change. A handler may set
        // another style property, and that starts a fresh rebuild.
        StyleChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnFontFamilyChanged(string value) => RebuildStyle();

    partial void OnFontWeightChanged(int value) => RebuildStyle();

    partial void OnIsItalicChanged(bool value) => RebuildStyle();

    partial void OnTextColorChanged(string value) => RebuildStyle();

    partial void OnTextOpacityChanged(double value) => RebuildStyle();

    partial void OnBackgroundColorChanged(string value) => RebuildStyle();

    partial void OnBackgroundOpacityChanged(double value) => RebuildStyle();

    partial void OnOutlineColorChanged(string? value) => RebuildStyle();

    partial void OnOutlineWidthChanged(double value) => RebuildStyle();

    partial void OnShadowDepthChanged(double value) => RebuildStyle();

    partial void OnCapitalizationChanged(TextCapitalization value) => RebuildStyle();

    partial void OnLineHeightChanged(double value) => RebuildStyle();

    partial void OnLetterSpacingChanged(double value) => RebuildStyle();

    partial void OnAlignmentChanged(WidgetTextAlignment value) => RebuildStyle();

    partial void OnFontSizeChanged(double value) => RebuildStyle();

    partial void OnPaddingTopChanged(double value) => RebuildStyle();

    partial void OnPaddingRightChanged(double value) => RebuildStyle();

    partial void OnPaddingBottomChanged(double value) => RebuildStyle();

    partial void OnPaddingLeftChanged(double value) => RebuildStyle();

    /// <summary>
    /// Turning the background on or off and changing its fit both raise the same event.
    /// </summary>
    partial void OnUsesBackgroundChanged(bool value) => BackgroundToggled?.Invoke(this, EventArgs.Empty);

    partial void OnBackgroundFitChanged(BackgroundFit value) => BackgroundToggled?.Invoke(this, EventArgs.Empty);

    partial void OnNdiQualityChanged(NdiQuality value) => NdiQualityChanged?.Invoke(this, EventArgs.Empty);

    partial void OnNdiEnabledChanged(bool value) => NdiEnabledChanged?.Invoke(this, EventArgs.Empty);

    partial void OnNdiTransparentChanged(bool value) => NdiTransparentChanged?.Invoke(this, EventArgs.Empty);

    partial void OnNdiMediaAudioChanged(bool value) => NdiMediaAudioChanged?.Invoke(this, EventArgs.Empty);

    partial void OnMediaAudioChanged(bool value) => MediaAudioChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// A list that clears its selection hands in <c>null</c>; the chosen device is
    /// kept instead.
    /// </summary>
    partial void OnCameraVideoDeviceChanged(string oldValue, string newValue)
    {
        // A null from a cleared list is undone by writing the backing field, not the property.
        // This raises no second change and no CameraChanged. The notifications that follow read
        // the kept device.
        if (newValue is null)
        {
            _cameraVideoDevice = oldValue;
            return;
        }
        RaiseCameraChanged();
    }

    partial void OnCameraAudioDeviceChanged(string oldValue, string newValue)
    {
        // The audio device is kept in the same way when a list hands in null.
        if (newValue is null)
        {
            _cameraAudioDevice = oldValue;
            return;
        }
        RaiseCameraChanged();
    }

    partial void OnCameraVideoChanged(bool value) => RaiseCameraChanged();

    partial void OnCameraAudioChanged(bool value) => RaiseCameraChanged();

    partial void OnCameraFitChanged(BackgroundFit value) => RaiseCameraChanged();
}
