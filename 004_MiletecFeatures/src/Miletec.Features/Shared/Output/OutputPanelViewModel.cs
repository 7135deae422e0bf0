/*
 * Builds the operator's preview of what the audience sees. It lists the screens, loads the chosen
 * screen's widgets and background, and writes the current live content into one view model per
 * widget. ReloadAsync reads the screen list and picks a screen; selecting a screen runs
 * LoadCanvasAsync, which builds one widget set, or one tile per ordinary screen when the screen is
 * a multiview. Every content source and both timers lead into ApplyContent, which writes one
 * shared snapshot into all drawn widgets. Loads can overlap, so each load owns a cancellation
 * source and a newer load cancels the older one.
 */
namespace Miletec.Features.Shared.Output;

using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Playback;

/// <summary>
/// What the audience sees right now — the live slide inside the chosen screen's shape, refreshed
/// when the screen is redesigned and re-filled the instant the live slide moves.
/// </summary>
public sealed partial class OutputPanelViewModel : ObservableObject
{
    private readonly IScreenRepository _screens;
    private readonly IScreenWidgetRepository _widgets;
    private readonly IBackgroundRepository _backgrounds;
    private readonly IMediaStore _media;
    private readonly ILiveOutput _live;
    private readonly ICountdownTimer _countdown;
    private readonly IStageNotes _notes;
    private readonly ILiveScripture _scripture;
    private readonly IScreenDesignSignal _design;
    private readonly IMediaPlayback _playback;
    private readonly IAudioMeters _meters;
    private readonly PlaybackPreview _preview;
    private readonly IClock _clock;
    private readonly ILogger<OutputPanelViewModel> _logger;
    private readonly DispatcherTimer _clockTimer;
    private readonly DispatcherTimer _meterTimer;
    /// <summary>
    /// The cancellation source of the load currently in flight, or null when none is running.
    /// </summary>
    private CancellationTokenSource? _pendingLoad;
    /// <summary>
    /// The last fully drawn design, used to skip rebuilding when a re-read finds the same content.
    /// </summary>
    private Shown? _shown;
    /// <summary>
    /// Set only while the screen list is being replaced, so selection changes made during that time
    /// start no load.
    /// </summary>
    private bool _repopulating;

    public OutputPanelViewModel(
        IScreenRepository screens,
        IScreenWidgetRepository widgets,
        IBackgroundRepository backgrounds,
        IMediaStore media,
        ILiveOutput live,
        ICountdownTimer countdown,
        CountdownViewModel countdownControls,
        IStageNotes notes,
        StageNotesViewModel stageNotes,
        ILiveScripture scripture,
        IScreenDesignSignal design,
        IMediaPlayback playback,
        IAudioMeters meters,
        PlaybackPreview preview,
        IClock clock,
        ILogger<OutputPanelViewModel> logger)
    {
        this._screens = screens ?? throw new ArgumentNullException(nameof(screens));
        this._widgets = widgets ?? throw new ArgumentNullException(nameof(widgets));
        this._backgrounds = backgrounds ?? throw new ArgumentNullException(nameof(backgrounds));
        this._media = media ?? throw new ArgumentNullException(nameof(media));
        this._live = live ?? throw new ArgumentNullException(nameof(live));
        this._countdown = countdown ?? throw new ArgumentNullException(nameof(countdown));
        this.Countdown = countdownControls ?? throw new ArgumentNullException(nameof(countdownControls));
        this._notes = notes ?? throw new ArgumentNullException(nameof(notes));
        this.StageNotes = stageNotes ?? throw new ArgumentNullException(nameof(stageNotes));
        this._scripture = scripture ?? throw new ArgumentNullException(nameof(scripture));
        this._design = design ?? throw new ArgumentNullException(nameof(design));
        this._playback = playback ?? throw new ArgumentNullException(nameof(playback));
        this._meters = meters ?? throw new ArgumentNullException(nameof(meters));
        this._preview = preview ?? throw new ArgumentNullException(nameof(preview));
        this._clock = clock ?? throw new ArgumentNullException(nameof(clock));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Both timers run at background priority on the constructing thread's dispatcher and start
        // only once a canvas needs them; ClearCanvas stops them. The clock timer re-applies
        // content once a second so a CurrentTime widget keeps moving.
        this._clockTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
        this._clockTimer.Tick += (_, _) => this.ApplyContent();
        // 66 ms gives about fifteen meter reads a second (1000 / 66 ≈ 15) for the per-tile audio
        // meters.
        this._meterTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(66) };
        this._meterTimer.Tick += (_, _) => this.ReadMeters();
        // Live slide, scripture and playback changes share one handler that also refreshes
        // NowShowing and Status; countdown and note changes only rewrite widget content.
        this._live.Changed += this.OnLiveChanged;
        this._countdown.Changed += (_, _) => this.ApplyContent();
        this._notes.Changed += (_, _) => this.ApplyContent();
        this._scripture.Changed += this.OnLiveChanged;
        this._playback.Changed += this.OnLiveChanged;
        // A design change rereads the whole screen list without a token and discards the task;
        // overlap with a running load is handled inside LoadCanvasAsync.
        this._design.Changed += (_, _) => _ = this.ReloadAsync(CancellationToken.None);
    }

    /// <summary>The live-countdown controls.</summary>
    public CountdownViewModel Countdown { get; }

    /// <summary>The stage/speaker note.</summary>
    public StageNotesViewModel StageNotes { get; }

    public string Title { get; } = Text.Get("Output_Title");

    public string Subtitle { get; } = Text.Get("Output_Subtitle");

    public ObservableCollection<Screen> Screens { get; } = new();

    public ObservableCollection<OutputWidgetViewModel> Widgets { get; } = new();

    /// <summary>The staged feeds when the chosen screen is a multiview — one miniature each, side by side.</summary>
    public ObservableCollection<OutputTileViewModel> Tiles { get; } = new();

    /// <summary>
    /// Changing this raises OnSelectedScreenChanged, which starts a canvas load unless the list is
    /// being repopulated.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScreen))]
    [NotifyPropertyChangedFor(nameof(CanvasWidth))]
    [NotifyPropertyChangedFor(nameof(IsMultiview))]
    [NotifyPropertyChangedFor(nameof(CanvasHeight))]
    private Screen? _selectedScreen;

    [ObservableProperty]
    private string? _errorMessage;

    public bool HasScreen => this.SelectedScreen is not null;

    /// <summary>
    /// True when there is no ordinary screen, even if multiview screens exist, because a multiview
    /// only draws ordinary screens.
    /// </summary>
    public bool HasNoScreens => !this.Screens.Any(screen => !screen.IsMultiview);

    public bool IsMultiview => this.SelectedScreen?.IsMultiview ?? false;

    /// <summary>
    /// One column for up to two tiles and two columns beyond that; for example, three tiles give
    /// two columns.
    /// </summary>
    public int TileColumns => this.Tiles.Count > 2 ? 2 : 1;

    public string NoScreensMessage { get; } = Text.Get("Output_NoScreens");

    /// <summary>The drawn canvas in design pixels — the shape the composition stage is inked to.</summary>
    public double CanvasWidth => this.SelectedScreen?.CanvasWidth ?? ScreenValidation.DefaultCanvasWidth;

    /// <summary>
    /// With nothing selected, both canvas dimensions fall back to the validation defaults.
    /// </summary>
    public double CanvasHeight => this.SelectedScreen?.CanvasHeight ?? ScreenValidation.DefaultCanvasHeight;

    /// <summary>What the audience sees, naming the source — "Now showing" above the preview shape.</summary>
    public string NowShowing
        => this._live.Current?.SourceTitle
        ?? this._scripture.Current?.Reference
        ?? this._playback.Current?.Name;

    /// <summary>The caption under the preview shape, noting where in the source the view is.</summary>
    public string Status
    {
        get
        {
            LiveSlide? slide = this._live.Current;
            LiveVerse? verse = this._scripture.Current;
            LiveMedia? media = this._playback.Current;
            // Sources are checked in a fixed priority: a live slide beats a verse, a verse beats
            // media, and any media kind other than image or video is reported as sound.
            return slide is not null
                ? Text.Format("Output_SlideOf", slide.Number, slide.Count)
                : verse is not null
                    ? Text.Format("Output_VerseOf", verse.Number, verse.Count)
                    : media?.Kind == Miletec.Core.MediaLibrary.MediaKind.Image
                        ? Text.Get("Player_Picture")
                        : media?.Kind == Miletec.Core.MediaLibrary.MediaKind.Video
                            ? Text.Get("Player_Video")
                            : media is not null
                                ? Text.Get("Player_Sound")
                                : Text.Get("Output_Nothing");
        }
    }

    [RelayCommand]
    private Task RefreshAsync(CancellationToken cancellationToken) => this.ReloadAsync(cancellationToken);

    public async Task ReloadAsync(CancellationToken cancellationToken)
    {
        try
        {
            // ConfigureAwait(true) keeps the continuation on the captured context, where the bound
            // collections and properties below are changed.
            IReadOnlyList<Screen> screens = await this._screens.ListAsync(cancellationToken).ConfigureAwait(true);
            // The Id is remembered before the list is replaced, so the same screen can be picked
            // again from the freshly read objects.
            long? chosen = this.SelectedScreen?.Id;
            // The bound collection is rebuilt only when the read list differs element by element
            // under Screen's equality.
            if (!screens.SequenceEqual(this.Screens))
            {
                // The flag makes OnSelectedScreenChanged ignore the null selection below, so
                // clearing the list starts no load that would at once be replaced.
                this._repopulating = true;
                try
                {
                    this.SelectedScreen = null;
                    this.Screens.Clear();
                    foreach (Screen screen in screens)
                    {
                        this.Screens.Add(screen);
                    }
                }
                finally
                {
                    this._repopulating = false;
                }

                // HasNoScreens depends on the collection's contents, so it is raised only after a
                // rebuild.
                this.OnPropertyChanged(nameof(this.HasNoScreens));
            }

            Screen? first = screens.Count > 0 ? screens[0] : null;
            // Falls back to the first screen when the old one is gone or none was chosen; the
            // result is null only when the list is empty.
            Screen? selected = screens.FirstOrDefault(screen => screen.Id == chosen) ?? first;
            // Setting an equal value raises no change, so the canvas is loaded directly here. For
            // example, an empty list leaves both values null, and LoadCanvasAsync(null) clears the
            // canvas; an unchanged selection rereads its design.
            if (EqualityComparer<Screen?>.Default.Equals(selected, this.SelectedScreen))
            {
                await this.LoadCanvasAsync(selected).ConfigureAwait(true);
            }
            else
            {
                // A different screen goes through the property, so bindings update and
                // OnSelectedScreenChanged starts the load.
                this.SelectedScreen = selected;
            }

            SharedLog.ScreensListed(this._logger, this.Screens.Count);
            this.ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Other failures are logged and shown as a read error instead of escaping the
            // discarded task.
            SharedLog.PreviewFailed(this._logger, exception);
            this.ErrorMessage = Text.Get("Common_ScreensReadFailed");
        }
    }

    partial void OnSelectedScreenChanged(Screen? value)
    {
        if (this._repopulating)
        {
            return;
        }

        // The task is discarded because LoadCanvasAsync catches its own errors and cancellation.
        _ = this.LoadCanvasAsync(value);
    }

    private async Task LoadCanvasAsync(Screen? screen)
    {
        // Any earlier load still running is cancelled first, so only the latest selection draws.
        this.CancelPending();
        if (screen is null)
        {
            this.ClearCanvas();
            return;
        }

        var pending = new CancellationTokenSource();
        this._pendingLoad = pending;
        try
        {
            // A multiview draws every ordinary screen in list order, and any other screen draws
            // only itself. A multiview with no ordinary screens draws nothing.
            IReadOnlyList<Screen> drawn = screen.IsMultiview
                ? new List<Screen>(this.Screens.Where(item => !item.IsMultiview))
                : new[] { screen };
            var parts = new List<Composition>();
            foreach (Screen part in drawn)
            {
                // Each part reads its widgets and then its background with this load's token, so a
                // newer load can stop this one between reads.
                IReadOnlyList<ScreenWidget> stored = await this._widgets.ListAsync(part.Id, pending.Token).ConfigureAwait(true);
                (string? backgroundPath, BackgroundKind backgroundKind) = await this.FindBackgroundAsync(part, stored, pending.Token).ConfigureAwait(true);
                parts.Add(new Composition(part.Id, part.CanvasWidth, part.CanvasHeight, part.SafeMargin, stored, backgroundPath, backgroundKind));
            }

            // A cancel that arrives after the last read returns without touching the canvas and
            // leaves it to the newer load.
            if (pending.IsCancellationRequested)
            {
                return;
            }

            var shown = new Shown(screen.Id, parts);
            // When the reread content matches what is drawn, the existing widget view models are
            // kept and only refilled with live content.
            if (shown.SameAs(this._shown))
            {
                this.ApplyContent();
                return;
            }

            // Otherwise everything drawn is discarded, which also stops both timers; they restart
            // below only if they are still needed.
            this.ClearCanvas();
            if (screen.IsMultiview)
            {
                for (int index = 0; index < drawn.Count; index++)
                {
                    // drawn and parts share indexes, so parts[index] is this tile's composition.
                    var tile = new OutputTileViewModel(drawn[index].Id, drawn[index].Name, drawn[index].CanvasWidth, drawn[index].CanvasHeight, MediaSound.MeterKey(drawn[index].Id, parts[index].Widgets));
                    Fill(tile.Widgets, parts[index]);
                    this.Tiles.Add(tile);
                }
            }
            else
            {
                // drawn holds exactly this one screen here, so parts[0] is present.
                Fill(this.Widgets, parts[0]);
            }

            // The design is recorded only after a complete fill, so a failed or cancelled load
            // never counts as shown.
            this._shown = shown;
            this.OnPropertyChanged(nameof(this.TileColumns));
            if (this.Tiles.Count > 0)
            {
                this._meterTimer.Start();
            }

            this.ApplyContent();
            // The per-second clock refresh runs only when some drawn widget shows the current
            // time.
            if (this.AllWidgets().Any(widget => widget.Kind == WidgetKind.CurrentTime))
            {
                this._clockTimer.Start();
            }

            // The count spans the main canvas and every tile; one of the two is empty after a
            // fill.
            int drawnWidgets = this.Widgets.Count + this.Tiles.Sum(tile => tile.Widgets.Count);
            SharedLog.PreviewLoaded(this._logger, screen.Id, drawnWidgets);
            this.ErrorMessage = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            SharedLog.PreviewFailed(this._logger, exception);
            // On failure the canvas is cleared, so no half-built design stays on screen.
            this.ClearCanvas();
            this.ErrorMessage = Text.Get("Output_DesignReadFailed");
        }
        finally
        {
            // A newer load may already have replaced the field, so only this load's own source is
            // cleared. It is always disposed here because CancelPending only cancels.
            if (ReferenceEquals(this._pendingLoad, pending))
            {
                this._pendingLoad = null;
            }

            pending.Dispose();
        }
    }

    private void ClearCanvas()
    {
        this.Widgets.Clear();
        this.Tiles.Clear();
        // Forgetting the last shown design forces the next load to rebuild rather than match
        // against an empty canvas.
        this._shown = null;
        this._clockTimer.Stop();
        this._meterTimer.Stop();
    }

    private static void Fill(ObservableCollection<OutputWidgetViewModel> into, Composition part)
    {
        // Widgets are created in the order InDrawingOrder returns, keyed on each widget's Kind.
        foreach (ScreenWidget widget in WidgetCatalog.InDrawingOrder(part.Widgets, item => item.Kind))
        {
            var view = new OutputWidgetViewModel(widget, part.CanvasWidth, part.CanvasHeight, part.SafeMargin);
            // The background goes only to widgets that use it, and only when its file was found.
            if (part.BackgroundPath is not null && widget.UsesBackground)
            {
                view.ShowBackground(part.BackgroundPath, part.BackgroundKind);
            }

            into.Add(view);
        }
    }

    private void ReadMeters()
    {
        try
        {
            // Each tile's meter reads from the shared meter source; an exception is logged instead
            // of escaping the timer tick.
            foreach (OutputTileViewModel tile in this.Tiles)
            {
                tile.Meter.Read(this._meters);
            }
        }
        catch (Exception exception)
        {
            SharedLog.PreviewFailed(this._logger, exception);
        }
    }

    /// <summary>
    /// Yields the main canvas widgets and then each tile's widgets in tile order.
    /// </summary>
    private IEnumerable<OutputWidgetViewModel> AllWidgets()
        => this.Widgets.Concat(this.Tiles.SelectMany(tile => tile.Widgets));

    /// <summary>Where on disk the screen's background file is — or null when no widget uses it or it can't be found.</summary>
    private async Task<(string? Path, BackgroundKind Kind)> FindBackgroundAsync(Screen screen, IReadOnlyList<ScreenWidget> stored, CancellationToken cancellationToken)
    {
        // The lookup is skipped when the screen has no background or no widget shows one. Every
        // failure path returns a null path, with Image as a placeholder kind.
        if (screen.BackgroundItemId is not { } backgroundId || !stored.Any(widget => widget.UsesBackground))
        {
            return (null, BackgroundKind.Image);
        }

        BackgroundItem? item = await this._backgrounds.FindItemAsync(backgroundId, cancellationToken).ConfigureAwait(true);
        if (item is null)
        {
            return (null, BackgroundKind.Image);
        }

        // A stored item whose file cannot be resolved is logged and treated as having no
        // background.
        string? path = this._media.ResolvePath(item.FileName);
        if (path is null)
        {
            SharedLog.BackgroundMissing(this._logger, item.Id);
            return (null, BackgroundKind.Image);
        }

        return (path, item.Kind);
    }

    private void OnLiveChanged(object? sender, EventArgs e)
    {
        this.ApplyContent();
        this.OnPropertyChanged(nameof(this.NowShowing));
        this.OnPropertyChanged(nameof(this.Status));
    }

    /// <summary>
    /// Writes what is on the air now into every shown widget — the live slide or scripture, the
    /// playing media, the clock, the countdown and the stage note. The wall clock re-applies each
    /// second while the screen shows one; moving the live slide re-fills at once. Skipped when
    /// nothing is drawn.
    /// </summary>
    private void ApplyContent()
    {
        if (this.Widgets.Count == 0 && this.Tiles.Count == 0)
        {
            return;
        }

        // One snapshot is built per pass, so the main canvas and every tile show the same clock
        // text and live state.
        var content = new LiveContent(this._live.Current, ClockText.For(this._clock.UtcNow), this._countdown.State.Label, this._notes.State.Display, this._live.LinePair, this._scripture.Current, this._playback.Current);
        this.Apply(this.Widgets, content);
        foreach (OutputTileViewModel tile in this.Tiles)
        {
            this.Apply(tile.Widgets, content);
        }
    }

    private void Apply(IReadOnlyCollection<OutputWidgetViewModel> widgets, LiveContent content)
    {
        // Each widget receives the kinds of all widgets on its own canvas, so a tile's widgets see
        // only that tile's kinds.
        WidgetKind[] kinds = widgets.Select(widget => widget.Kind).ToArray();
        foreach (OutputWidgetViewModel widget in widgets)
        {
            widget.Apply(content, kinds, this._preview);
        }
    }

    private void CancelPending()
    {
        // The field is cleared before cancelling so the cancelled load's finally sees that it is
        // no longer current; that load, not this method, disposes the source.
        CancellationTokenSource? pending = this._pendingLoad;
        this._pendingLoad = null;
        if (pending is not null && !pending.IsCancellationRequested)
        {
            pending.Cancel();
        }
    }

    /// <summary>
    /// What was drawn last, compared by content rather than by reference — the design signal's re-read pass
    /// builds a fresh list per part even when nothing changed.
    /// </summary>
    private sealed record Shown(long ScreenId, IReadOnlyList<Composition> Parts)
    {
        /// <summary>
        /// Equal only with the same screen and the same number of parts, matched in order; a null
        /// previous state never matches.
        /// </summary>
        public bool SameAs(Shown? other)
            => other is not null
               && this.ScreenId == other.ScreenId
               && this.Parts.Count == other.Parts.Count
               && this.Parts.Zip(other.Parts).All(pair => pair.First.SameAs(pair.Second));
    }

    /// <summary>One drawn canvas's widget list and background.</summary>
    private sealed record Composition(long ScreenId, int CanvasWidth, int CanvasHeight, double SafeMargin, IReadOnlyList<ScreenWidget> Widgets, string? BackgroundPath, BackgroundKind BackgroundKind)
    {
        /// <summary>
        /// Every field is compared, and widgets are compared element by element with their own
        /// equality, so a changed background file or kind forces a rebuild.
        /// </summary>
        public bool SameAs(Composition? other)
            => other is not null
               && this.ScreenId == other.ScreenId
               && this.CanvasWidth == other.CanvasWidth
               && this.CanvasHeight == other.CanvasHeight
               && this.SafeMargin.Equals(other.SafeMargin)
               && this.BackgroundKind == other.BackgroundKind
               && string.Equals(this.BackgroundPath, other.BackgroundPath, StringComparison.Ordinal)
               && this.Widgets.SequenceEqual(other.Widgets);
    }
}
