using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Playback;
using Miletec.Core.Playback;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// One widget as a screen draws it: its content already resolved and its
/// style normalized, so the XAML has nothing to decide and the
/// unplugged preview and the real output cannot disagree about either.
/// </summary>
public sealed partial class OutputWidgetViewModel : ObservableObject
{
    private string? _ownBackgroundPath;
    private BackgroundKind _ownBackgroundKind;

    /// <summary>
    /// Sizes a widget for the screen it sits on. <paramref name="canvasWidth"/>
    /// and <paramref name="canvasHeight"/> are the screen's canvas, so the
    /// style can be fitted to its safe area; passing them as zero keeps an
    /// older screen's widgets as they were.
    /// </summary>
    public OutputWidgetViewModel(ScreenWidget widget)
        : this(widget, 0, 0, 0) { }
    public OutputWidgetViewModel(ScreenWidget widget, int canvasWidth, int canvasHeight, double safeMargin)
    {
        ArgumentNullException.ThrowIfNull(widget);
        Kind = widget.Kind;
        Style = SafeArea.Apply(widget.Style.Normalize(), widget.Bounds, canvasWidth, canvasHeight, safeMargin);
        UsesBackground = widget.UsesBackground;
        BackgroundFit = widget.BackgroundFit;
        X = widget.Bounds.X;
        Y = widget.Bounds.Y;
        Width = widget.Bounds.Width;
        Height = widget.Bounds.Height;
    }

    public WidgetKind Kind { get; }
    public WidgetStyle Style { get; }
    public bool UsesBackground { get; }
    public BackgroundFit BackgroundFit { get; }
    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayText))]
    [NotifyPropertyChangedFor(nameof(HasContent))]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private string _text = string.Empty;

    /// <summary>
    /// Text after its capitalization is applied, which is what the canvas
    /// shows and what the operator's preview must therefore show too. The
    /// raw <see cref="Text"/> stays alongside it.
    /// </summary>
    public string DisplayText => TextCase.Apply(Text, Style.Capitalization);

    /// <summary>
    /// Whether this widget has anything to print. This decides whether
    /// its box is drawn at all, so an empty one does not show as a dark
    /// empty panel on a live screen.
    /// </summary>
    public bool HasContent => !string.IsNullOrWhiteSpace(Text);

    /// <summary>
    /// Whether the widget's box is showing anything: its text, or its
    /// background picture if it draws one. Not the same question as
    /// <see cref="HasContent"/>, and asking the wrong one is why a
    /// background used to stop at its text box or never appear at all:
    /// the canvas decided a box existed from a different condition than
    /// the preview did.
    /// </summary>
    public bool IsVisible => HasContent || BackgroundPath != null || Player != null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private string? _backgroundPath;

    [ObservableProperty]
    private bool _backgroundIsImage;
    [ObservableProperty]
    private bool _backgroundIsVideo;
    [ObservableProperty]
    private string? _backgroundImagePath;
    [ObservableProperty]
    private string? _backgroundVideoPath;

    /// <summary>
    /// For a media widget on this screen: the player whose video it shows.
    /// Not serialized, not in the document: this is a projection of
    /// <see cref="LiveContent.Media"/> for this screen, not a source. When
    /// it is set it is the operator's and the screen's projection of
    /// <b>the same</b> player — one decoder, one set of media transforms,
    /// so the two cannot drift in size or order the way two independently
    /// running players could. <c>null</c> means there is no video to show
    /// here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private PlaybackPreview? _player;

    public int MinLines => WidgetCatalog.MinLines(Kind);

    public override string ToString() => WidgetCatalog.DisplayName(Kind);

    /// <summary>
    /// Draws this widget from the shared content and the screen's own
    /// composition. This exists once because both consumers used to climb
    /// the view-model tree themselves — one for the operator's preview,
    /// one for the real outputs — and each had its own notion of what a
    /// screen shows. What a screen shows is a property of the screen, so
    /// it cannot have two readings that happen to agree.
    /// </summary>
    public void Apply(LiveContent content) => Apply(content, new[] { Kind });

    /// <summary>
    /// What this widget means on a screen that draws
    /// <paramref name="onScreen"/>. The token rule is in
    /// <see cref="LiveContent.TextFor(WidgetKind, IReadOnlyCollection{WidgetKind})"/>;
    /// this is only where it is asked, once per screen this widget is
    /// drawn on.
    /// </summary>
    public void Apply(LiveContent content, IReadOnlyCollection<WidgetKind> onScreen) =>
        Apply(content, onScreen, null);

    /// <summary>
    /// Also hands a media widget the player when there is a video to
    /// play. <paramref name="player"/> is the operator's projection of the
    /// <b>same</b> player the audience's widget uses.
    /// </summary>
    public void Apply(LiveContent content, IReadOnlyCollection<WidgetKind> onScreen, PlaybackPreview? player)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(onScreen);
        // What this widget says on this screen depends on what else the screen
        // draws: a lyric beside a clock has no room for the other translation.
        Text = content.TextFor(Kind, onScreen);
        // Media from the list counts only when it has a picture and this
        // screen draws a media widget.
        var media = content.Media;
        var picture = media is { HasPicture: true } && onScreen.Any(WidgetCatalog.IsMedia) ? content.Media : null;
        if (WidgetCatalog.IsMedia(Kind) && picture != null)
        {
            // Only a video carries the player; a still picture is drawn as the background.
            Player = picture.Kind == MediaKind.Video ? player : null;
            Draw(picture.Kind == MediaKind.Image ? picture.Path : null, BackgroundKind.Image);
            return;
        }
        Player = null;
        Draw(picture == null ? _ownBackgroundPath : null, _ownBackgroundKind);
    }

    /// <summary>
    /// Remembers this widget's own background and draws it when there is
    /// no picture from the list to show instead. Kept per instance
    /// because every screen that draws a widget holds its own copy of
    /// it, and the backdrop they all draw was picked once on one of
    /// them.
    /// </summary>
    public void ShowBackground(string? path, BackgroundKind kind)
    {
        _ownBackgroundPath = path;
        _ownBackgroundKind = kind;
        Draw(path, kind);
    }

    private void Draw(string? path, BackgroundKind kind)
    {
        if (path == null)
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
        if (!image)
            BackgroundImagePath = null;
        if (!video)
            BackgroundVideoPath = null;
        BackgroundPath = path;
        BackgroundImagePath = image ? path : null;
        BackgroundVideoPath = video ? path : null;
        BackgroundIsImage = image;
        BackgroundIsVideo = video;
    }
}
