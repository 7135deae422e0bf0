using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Capture;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Canvas;

/// <summary>Shows the selected screen at true size with its widgets.</summary>
public sealed partial class ScreenCanvasViewModel : ObservableObject
{
    private readonly IScreenWidgetRepository _widgets;
    private readonly IScreenRepository _screens;
    private readonly IBackgroundRepository _backgrounds;
    private readonly IMediaStore _media;
    private readonly IScreenDesignSignal _design;
    private readonly ICaptureDevices _captureDevices;
    /// <summary>
    /// True while the canvas is being filled, so a camera selection restored from storage is not
    /// saved straight back.
    /// </summary>
    private bool _settling;
    private readonly IClock _clock;
    private readonly ILogger<ScreenCanvasViewModel> _logger;
    private readonly DispatcherTimer _clockTimer;
    /// <summary>
    /// Bumped only by ShowAsync; other work captures it and compares after each await.
    /// </summary>
    private int _loadVersion;

    public ScreenCanvasViewModel(
        IScreenWidgetRepository widgets,
        IScreenRepository screens,
        IBackgroundRepository backgrounds,
        IMediaStore media,
        IScreenDesignSignal design,
        ICaptureDevices captureDevices,
        IClock clock,
        ILogger<ScreenCanvasViewModel> logger)
    {
        _widgets = widgets ?? throw new ArgumentNullException(nameof(widgets));
        _screens = screens ?? throw new ArgumentNullException(nameof(screens));
        _backgrounds = backgrounds ?? throw new ArgumentNullException(nameof(backgrounds));
        _media = media ?? throw new ArgumentNullException(nameof(media));
        _design = design ?? throw new ArgumentNullException(nameof(design));
        _captureDevices = captureDevices ?? throw new ArgumentNullException(nameof(captureDevices));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _clockTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _clockTimer.Tick += (_, _) => UpdateClockWidgets();

        // One save for a burst of style changes, not one per pixel of a drag.
        _styleSaveTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(400),
        };
        _styleSaveTimer.Tick += (_, _) => FlushStyleSavesAsync();

        _design.Changed += (_, _) => RefreshBackgroundAsync();
    }

    /// <summary>The widgets shown on the canvas.</summary>
    public ObservableCollection<CanvasWidgetViewModel> Widgets { get; } = [];

    /// <summary>The capture boards available to a camera widget, with one leading "None".</summary>
    public ObservableCollection<CaptureChoice> VideoDevices { get; } = [];

    /// <summary>The audio inputs available to a camera widget, with one leading "None".</summary>
    public ObservableCollection<CaptureChoice> AudioDevices { get; } = [];

    /// <summary>The widgets carrying a normal source, in the order they are drawn.</summary>
    public ObservableCollection<CanvasWidgetViewModel> DrawnWidgets { get; } = [];

    /// <summary>Shown when no screen is selected.</summary>
    public string EmptyMessage { get; } = Text.Get("Screens_SelectToDesign");

    /// <summary>True when a screen is selected.</summary>
    public bool HasScreen => Screen is not null;

    /// <summary>True when the request was for multiview, which is read-only.</summary>
    public bool IsMultiview => Screen?.IsMultiview is true;

    /// <summary>True when the selected screen can be designed.</summary>
    public bool IsDesignable => Screen is not null && !Screen.IsMultiview;

    /// <summary>True when a safe area is set on a designable screen.</summary>
    public bool HasSafeGuide => Screen is { IsMultiview: false, SafeMargin: > 0 };

    /// <summary>The safe-area guide in canvas units, or empty when there is none.</summary>
    public WidgetRect SafeGuide =>
        Screen is null ? default : SafeArea.Area(Screen.CanvasWidth, Screen.CanvasHeight, Screen.SafeMargin);

    /// <summary>The name of the screen shown.</summary>
    public string ScreenName => Screen?.Name ?? string.Empty;

    /// <summary>The canvas width in pixels.</summary>
    public double CanvasWidth => Screen?.CanvasWidth ?? ScreenValidation.DefaultCanvasWidth;

    /// <summary>The canvas height in pixels.</summary>
    public double CanvasHeight => Screen?.CanvasHeight ?? ScreenValidation.DefaultCanvasHeight;

    /// <summary>The canvas size as displayed, for example 1920 x 1080.</summary>
    public string SizeLabel => Screen?.CanvasLabel ?? string.Empty;

    /// <summary>The widgets currently shown, for reflecting the palette toggles.</summary>
    public IReadOnlyCollection<WidgetKind> ActiveKinds =>
        new List<WidgetKind>(Widgets.Where(static widget => widget.IsActive).Select(static widget => widget.Kind));

    /// <summary>The selected widget, for the editor beside the screen.</summary>
    public CanvasWidgetViewModel? SelectedWidget => Widgets.FirstOrDefault(static widget => widget.IsSelected);

    /// <summary>True when a widget can be edited; false shows the empty hint.</summary>
    public bool HasSelectedWidget => SelectedWidget is not null;

    /// <summary>The screen shown; clears the canvas when null or multiview.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScreen))]
    [NotifyPropertyChangedFor(nameof(ScreenName))]
    [NotifyPropertyChangedFor(nameof(IsMultiview))]
    [NotifyPropertyChangedFor(nameof(IsDesignable))]
    [NotifyPropertyChangedFor(nameof(CanvasWidth))]
    [NotifyPropertyChangedFor(nameof(CanvasHeight))]
    [NotifyPropertyChangedFor(nameof(SizeLabel))]
    [NotifyPropertyChangedFor(nameof(HasSafeGuide))]
    [NotifyPropertyChangedFor(nameof(SafeGuide))]
    public partial Screen? Screen { get; set; }

    /// <summary>Why the canvas is empty, shown over it.</summary>
    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    /// <summary>Loads the widgets of screen, replacing whatever was shown.</summary>
    public async Task ShowAsync(Screen? screen, CancellationToken cancellationToken)
    {
        // Each call takes a new version. Every await below and in the save handlers compares
        // against it, so a load or save that was overtaken by a later ShowAsync drops its results
        // instead of writing into the newer canvas.
        int version = ++_loadVersion;
        Screen = screen;
        Widgets.Clear();
        DrawnWidgets.Clear();
        ErrorMessage = null;

        if (screen is null || screen.IsMultiview)
        {
            _clockTimer.Stop();
            // Nothing is filling, so camera changes made from here on are saved.
            _settling = false;
            return;
        }

        _settling = true;
        try
        {
            // ConfigureAwait(true) keeps the continuation on the dispatcher thread, which the
            // observable collections and the timers need.
            IReadOnlyList<ScreenWidget> widgets = await _widgets.ListAsync(screen.Id, cancellationToken).ConfigureAwait(true);
            // A newer ShowAsync ran while this one waited and has already cleared the collections;
            // adding these widgets would mix two screens.
            if (version != _loadVersion)
            {
                return;
            }

            foreach (ScreenWidget widget in widgets)
            {
                Place(Track(new CanvasWidgetViewModel(widget, screen.CanvasWidth, screen.CanvasHeight)));
            }

            RefreshCaptureDevices();
            NotifySelection();
            // This may replace Screen with a freshly read copy, so the version is checked again
            // afterwards.
            await RefreshBackgroundAsync().ConfigureAwait(true);
            if (version != _loadVersion)
            {
                return;
            }

            UpdateClockWidgets();
            // The clock only ticks once a load has finished; an empty or multiview canvas stops
            // it.
            _clockTimer.Start();
            ScreensLog.CanvasLoaded(_logger, screen.Id, Widgets.Count);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            // The failure is still logged, but the message only appears if no newer load replaced
            // this one.
            if (version == _loadVersion)
            {
                ErrorMessage = Text.Get("Screens_CanvasReadFailed");
            }
        }
        finally
        {
            // Only the current load clears the flag; an overtaken load finishing late must not
            // clear it while the newer load is still filling.
            if (version == _loadVersion)
            {
                _settling = false;
            }
        }
    }

    /// <summary>Places kind on the screen when it is absent, removes it when it is shown.</summary>
    public async Task ToggleAsync(WidgetKind kind, CancellationToken cancellationToken)
    {
        Screen? screen = Screen;
        if (screen is null || screen.IsMultiview)
        {
            return;
        }
        // Captured, not incremented: a toggle is not a new load, and it yields to any ShowAsync
        // that starts while it waits.
        int version = _loadVersion;

        try
        {
            CanvasWidgetViewModel? placed = Widgets.FirstOrDefault(widget => widget.Kind == kind);
            if (placed is not null && !placed.IsDrawn)
            {
                // These have no source to remove, so the toggle is only their
                // NDI output; removing them would offer nothing back.
                placed.NdiEnabled = !placed.NdiEnabled;
                Select(placed);
                ScreensLog.WidgetToggled(_logger, screen.Id, kind, placed.NdiEnabled);
                return;
            }
            else if (placed is not null)
            {
                Result removed = await _widgets.RemoveAsync(screen.Id, kind, cancellationToken).ConfigureAwait(true);
                // ShowAsync has already cleared the collections, so the removed widget only needs
                // unhooking and its pending style save dropping; Overtaken still announces that
                // the stored screen changed.
                if (version != _loadVersion)
                {
                    Untrack(placed);
                    _pendingStyleSaves.Remove(placed);
                    Overtaken(screen, kind);
                    return;
                }
                if (removed.IsFailure)
                {
                    ErrorMessage = ErrorText.For(removed.Error);
                    return;
                }

                // Unhook and drop the pending save before dropping the widget, so a delayed style
                // flush does not write to a widget that no longer exists.
                Untrack(placed);
                _pendingStyleSaves.Remove(placed);
                _ = Widgets.Remove(placed);
                _ = DrawnWidgets.Remove(placed);
                NotifySelection();
                ScreensLog.WidgetToggled(_logger, screen.Id, kind, false);
            }
            else
            {
                // Some widgets travel together; placing one brings its companion with it.
                WidgetKind? companion = WidgetCatalog.PlacedWith(kind, new List<WidgetKind>(
                    Widgets.Select(static item => item.Kind)));

                CanvasWidgetViewModel? widget = await PlaceNewAsync(screen, kind, version, cancellationToken).ConfigureAwait(true);
                if (version != _loadVersion)
                {
                    Overtaken(screen, kind);
                    return;
                }
                if (widget is null)
                {
                    return;
                }

                // The companion is only tried once the main widget was placed. A failure has
                // already shown its message through Say, so the early return below keeps that
                // message instead of clearing it.
                bool companionFailed = companion is WidgetKind other
                    && await PlaceNewAsync(screen, other, version, cancellationToken).ConfigureAwait(true) is null;
                if (version != _loadVersion)
                {
                    Overtaken(screen, kind);
                    return;
                }

                Select(widget);
                if (companionFailed)
                {
                    UpdateClockWidgets();
                    _design.NotifyChanged();
                    return;
                }
            }

            UpdateClockWidgets();
            // A successful change clears any message left by an earlier failure.
            ErrorMessage = null;
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Screens_WidgetChangeFailed"));
        }
    }

    /// <summary>Creates kind with its defaults and puts it on the canvas.</summary>
    private async Task<CanvasWidgetViewModel?> PlaceNewAsync(
        Screen screen,
        WidgetKind kind,
        int version,
        CancellationToken cancellationToken)
    {
        WidgetRect bounds = WidgetCatalog.DefaultRect(kind, screen.CanvasWidth, screen.CanvasHeight);
        Result<long> added = await _widgets.AddAsync(screen.Id, kind, bounds, cancellationToken).ConfigureAwait(true);
        if (added.IsFailure)
        {
            Say(version, ErrorText.For(added.Error));
            return null;
        }
        // The row now exists in storage but belongs to a load that has ended; ToggleAsync sees the
        // same mismatch and raises Overtaken, so the design still refreshes.
        if (version != _loadVersion)
        {
            return null;
        }

        // This widget did not exist a moment ago, so it is not among the copies
        // the canvas already holds. Re-reading the screen the way first loading
        // the canvas did gives it the settings it was saved with.
        IReadOnlyList<ScreenWidget> reread = await _widgets.ListAsync(screen.Id, cancellationToken).ConfigureAwait(true);
        if (version != _loadVersion)
        {
            return null;
        }

        // If the re-read does not return the new id, the widget is built from its default bounds
        // and a fixed set of default settings.
        ScreenWidget widget = reread.FirstOrDefault(item => item.Id == added.Value)
            ?? new ScreenWidget(
                added.Value, screen.Id, kind, bounds, WidgetStyle.Default, false,
                BackgroundFit.Crop, NdiQuality.Auto, true, false, string.Empty, string.Empty,
                true, false, BackgroundFit.Crop, true, true);

        CanvasWidgetViewModel placedWidget = Track(new CanvasWidgetViewModel(widget, screen.CanvasWidth, screen.CanvasHeight));
        Place(placedWidget);
        ScreensLog.WidgetToggled(_logger, screen.Id, kind, true);

        return placedWidget;
    }

    /// <summary>Shows a message for the load still in effect when it ends.</summary>
    private void Say(int version, string? message)
    {
        // Messages from operations begun under an earlier load are dropped, so they never label a
        // different screen.
        if (version == _loadVersion)
        {
            ErrorMessage = message;
        }
    }

    /// <summary>Notes a place or remove that finished after the load ended.</summary>
    private void Overtaken(Screen screen, WidgetKind kind)
    {
        ScreensLog.WidgetChangeOvertaken(_logger, screen.Id, kind);
        _design.NotifyChanged();
    }

    /// <summary>Selects a widget; unselects the rest.</summary>
    [RelayCommand]
    private void Select(CanvasWidgetViewModel widget)
    {
        foreach (CanvasWidgetViewModel item in Widgets)
        {
            item.IsSelected = item == widget;
        }
        NotifySelection();
    }

    /// <summary>Watches a widget for changes that need saving.</summary>
    private CanvasWidgetViewModel Track(CanvasWidgetViewModel widget)
    {
        // Untrack must remove exactly these handlers, or a dropped widget could keep saving.
        widget.StyleChanged += OnWidgetStyleChanged;
        widget.BackgroundToggled += OnWidgetBackgroundToggled;
        widget.NdiQualityChanged += OnWidgetNdiQualityChanged;
        widget.NdiEnabledChanged += OnWidgetNdiEnabledChanged;
        widget.NdiTransparentChanged += OnWidgetNdiTransparentChanged;
        widget.NdiMediaAudioChanged += OnWidgetNdiMediaAudioChanged;
        widget.MediaAudioChanged += OnWidgetMediaAudioChanged;
        widget.CameraChanged += OnWidgetCameraChanged;
        return widget;
    }

    private void Untrack(CanvasWidgetViewModel widget)
    {
        widget.StyleChanged -= OnWidgetStyleChanged;
        widget.BackgroundToggled -= OnWidgetBackgroundToggled;
        widget.NdiQualityChanged -= OnWidgetNdiQualityChanged;
        widget.NdiEnabledChanged -= OnWidgetNdiEnabledChanged;
        widget.NdiTransparentChanged -= OnWidgetNdiTransparentChanged;
        widget.NdiMediaAudioChanged -= OnWidgetNdiMediaAudioChanged;
        widget.MediaAudioChanged -= OnWidgetMediaAudioChanged;
        widget.CameraChanged -= OnWidgetCameraChanged;
    }

    /// <summary>A camera widget's source changed; a change made while the canvas was filling is not saved.</summary>
    private void OnWidgetCameraChanged(object? sender, EventArgs e)
    {
        // RefreshCaptureDevices also sets this flag while it merges the lists.
        if (_settling)
        {
            // Restoring a held camera fires this just the same; writing it back
            // then would be a query each time a canvas loads.
            return;
        }
        if (sender is CanvasWidgetViewModel widget && widget.IsCamera)
        {
            SaveCameraAsync(widget);
        }
    }

    private async Task SaveCameraAsync(CanvasWidgetViewModel widget)
    {
        // The caller does not await this task, so every failure has to be caught and reported
        // here. CancellationToken.None lets the save finish even after the screen changes; only
        // the message is tied to the version.
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveCameraAsync(
                widget.Id,
                widget.ChosenVideoDevice,
                widget.ChosenAudioDevice,
                widget.CameraVideo,
                widget.CameraAudio,
                widget.CameraFit,
                CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }
            ScreensLog.WidgetCameraChanged(_logger, widget.Id, widget.CameraVideo, widget.CameraAudio);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Camera_SaveFailed"));
        }
    }

    /// <summary>Re-reads the boards and audio inputs the OS will give, and the "None" beside them.</summary>
    /// <remarks>On demand rather than on a timer: what is in a machine changes with the cables in it, and
    /// a poll to keep a dropdown fresh would spend its life asking Windows something that had not moved.</remarks>
    [RelayCommand]
    private void RefreshCaptureDevices()
    {
        // The previous value is restored rather than false, so a call from inside ShowAsync leaves
        // the load's flag set. Camera changes raised while the lists are merged are not saved.
        bool previous = _settling;
        _settling = true;
        try
        {
            Merge(VideoDevices, Choices(CaptureKind.Video));
            Merge(AudioDevices, Choices(CaptureKind.Audio));

            foreach (CanvasWidgetViewModel widget in Widgets)
            {
                if (widget.IsCamera)
                {
                    // Null when no board is chosen, rather than false, which would mean a chosen
                    // board is not receiving.
                    widget.CameraReceiving = string.IsNullOrEmpty(widget.ChosenVideoDevice)
                        ? null
                        : _captureDevices.IsReceiving(CaptureKind.Video, widget.ChosenVideoDevice);
                }
            }

            ErrorMessage = null;
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
        }
        finally
        {
            _settling = previous;
        }
    }

    private List<CaptureChoice> Choices(CaptureKind kind)
    {
        // "None" is always the first entry.
        List<CaptureChoice> choices = [CaptureChoice.None(kind)];
        foreach (CaptureDevice device in _captureDevices.List(kind))
        {
            choices.Add(new CaptureChoice(device.Id, device.Name));
        }

        // A board or mic this machine does not hold, so the choice stored is what
        // the dropdown shows rather than "None".
        foreach (CanvasWidgetViewModel widget in Widgets)
        {
            if (!widget.IsCamera)
            {
                continue;
            }
            string stored = kind == CaptureKind.Video ? widget.ChosenVideoDevice : widget.ChosenAudioDevice;
            // Added once per id, even when several camera widgets store the same missing device.
            if (stored.Length > 0 && !choices.Any(choice => choice.Id == stored))
            {
                choices.Add(CaptureChoice.Missing(stored));
            }
        }
        return choices;
    }

    /// <summary>Brings one dropdown's entries in line with the list just read, keeping the selection.</summary>
    /// <remarks>Entry by entry rather than by clearing: a Clear empties the SelectedItem too, and the board the
    /// user had chosen would have gone by the time the list is rebuilt. Matching on the id keeps it, for as long
    /// as the board is there to match.</remarks>
    private static void Merge(ObservableCollection<CaptureChoice> shown, List<CaptureChoice> wanted)
    {
        // Walking backwards keeps RemoveAt from skipping the entry after each one it removes.
        for (int index = shown.Count - 1; index >= 0; index--)
        {
            if (!wanted.Any(choice => choice.Id == shown[index].Id))
            {
                shown.RemoveAt(index);
            }
        }

        for (int index = 0; index < wanted.Count; index++)
        {
            CaptureChoice choice = wanted[index];
            if (!shown.Any(existing => existing.Id == choice.Id))
            {
                // New entries go in at their wanted position; entries already shown are never
                // moved. Example: shown [None, B] and wanted [None, A, B] gives [None, A, B].
                // Math.Min guards against an index past the end.
                shown.Insert(Math.Min(index, shown.Count), choice);
            }
        }
    }

    private void OnWidgetNdiTransparentChanged(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveNdiTransparentAsync(widget);
        }
    }

    private async Task SaveNdiTransparentAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveNdiTransparentAsync(
                widget.Id,
                widget.NdiTransparent,
                CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }

            ScreensLog.WidgetNdiTransparent(_logger, widget.Id, widget.NdiTransparent);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    private void OnWidgetNdiMediaAudioChanged(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveNdiMediaAudioAsync(widget);
        }
    }

    private async Task SaveNdiMediaAudioAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveNdiMediaAudioAsync(widget.Id, widget.NdiMediaAudio, CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }

            ScreensLog.WidgetNdiMediaAudio(_logger, widget.Id, widget.NdiMediaAudio);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    private void OnWidgetMediaAudioChanged(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveMediaAudioAsync(widget);
        }
    }

    private async Task SaveMediaAudioAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveMediaAudioAsync(widget.Id, widget.MediaAudio, CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }

            ScreensLog.WidgetMediaAudio(_logger, widget.Id, widget.MediaAudio);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    private void OnWidgetNdiEnabledChanged(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveNdiEnabledAsync(widget);
        }
    }

    private async Task SaveNdiEnabledAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveNdiEnabledAsync(widget.Id, widget.NdiEnabled, CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }

            ScreensLog.WidgetNdiEnabled(_logger, widget.Id, widget.NdiEnabled);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    /// <summary>Adds a widget that was just read to the canvas, media first among the drawn ones.</summary>
    private void Place(CanvasWidgetViewModel widget)
    {
        // Uses the tab open now, so a widget placed while a tab is showing matches the rest.
        widget.IsShownOnCanvas = WidgetCatalog.IsShownWhileDesigning(widget.Kind, _designGroup);
        Widgets.Add(widget);
        if (!widget.IsDrawn)
        {
            return;
        }
        if (WidgetCatalog.IsMedia(widget.Kind))
        {
            // Media goes to the front of the drawn order; every other kind follows in the order
            // placed.
            DrawnWidgets.Insert(0, widget);
        }
        else
        {
            DrawnWidgets.Add(widget);
        }
    }

    private void OnWidgetNdiQualityChanged(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveNdiQualityAsync(widget);
        }
    }

    private async Task SaveNdiQualityAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets.SaveNdiQualityAsync(
                widget.Id, widget.NdiQuality, CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }
            ScreensLog.WidgetNdiQuality(_logger, widget.Id, widget.NdiQuality);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    private void OnWidgetBackgroundToggled(object? sender, EventArgs e)
    {
        if (sender is CanvasWidgetViewModel widget)
        {
            SaveBackgroundAsync(widget);
        }
    }

    private async Task SaveBackgroundAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        try
        {
            Result saved = await _widgets
                .SaveBackgroundAsync(widget.Id, widget.UsesBackground, widget.BackgroundFit, CancellationToken.None)
                .ConfigureAwait(true);
            if (saved.IsFailure)
            {
                Say(version, ErrorText.For(saved.Error));
                return;
            }

            ScreensLog.WidgetBackgroundToggled(_logger, widget.Id, widget.UsesBackground);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_SettingSaveFailed"));
        }
    }

    private readonly HashSet<CanvasWidgetViewModel> _pendingStyleSaves = [];
    private readonly DispatcherTimer _styleSaveTimer;

    private void OnWidgetStyleChanged(object? sender, EventArgs e)
    {
        if (sender is not CanvasWidgetViewModel widget)
        {
            return;
        }
        // A set, so a widget changed many times in one burst is saved once.
        _pendingStyleSaves.Add(widget);
        _styleSaveTimer.Stop();
        // Restarting the timer delays the flush until 400 ms after the last change. Changes at 0,
        // 100 and 300 ms give a single flush at 700 ms.
        _styleSaveTimer.Start();
    }

    private async Task FlushStyleSavesAsync()
    {
        int version = _loadVersion;
        _styleSaveTimer.Stop();
        // Taken and cleared before any await, so changes arriving during the saves start the next
        // batch instead of being lost or changing the set while it is read.
        CanvasWidgetViewModel[] pending = [.. _pendingStyleSaves];
        _pendingStyleSaves.Clear();

        bool anySaved = false;
        foreach (CanvasWidgetViewModel widget in pending)
        {
            // Each widget is caught on its own, so one failed save does not stop the rest.
            try
            {
                Result saved = await _widgets
                    .SaveStyleAsync(widget.Id, widget.Style, CancellationToken.None)
                    .ConfigureAwait(true);
                if (saved.IsFailure)
                {
                    Say(version, ErrorText.For(saved.Error));
                    continue;
                }

                ScreensLog.WidgetStyled(_logger, widget.Id);
                Say(version, null);
                anySaved = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception error)
            {
                ScreensLog.ScreensFailed(_logger, error);
                Say(version, Text.Get("Common_SettingsSaveFailed"));
            }
        }

        // One design notice for the whole batch, and only when at least one save succeeded.
        if (anySaved)
        {
            _design.NotifyChanged();
        }
    }

    /// <summary>
    /// Also runs on every design change, including the ones this class raises after its own saves.
    /// </summary>
    private async Task RefreshBackgroundAsync()
    {
        Screen? screen = Screen;
        if (screen is null)
        {
            return;
        }

        int version = _loadVersion;
        try
        {
            string? path = null;
            BackgroundKind kind = BackgroundKind.Image;
            Screen? reread = await _screens.FindAsync(screen.Id, CancellationToken.None).ConfigureAwait(true);
            // The version check catches a new load. The id check catches Screen being changed to
            // another screen without a new load.
            if (version != _loadVersion || Screen?.Id != screen.Id)
            {
                return;
            }

            if (reread is not null)
            {
                // Replacing Screen refreshes the size, name and safe area with what was stored,
                // and leaves _loadVersion unchanged.
                Screen = reread;
            }
            if (reread?.BackgroundItemId is long itemId
                && await _backgrounds.FindItemAsync(itemId, CancellationToken.None).ConfigureAwait(true) is BackgroundItem item)
            {
                if (version != _loadVersion || Screen?.Id != screen.Id)
                {
                    return;
                }
                path = _media.ResolvePath(item.FileName);
                kind = item.Kind;
            }

            foreach (CanvasWidgetViewModel widget in Widgets)
            {
                // With no screen row or no background item, path stays null, which clears the
                // background on every widget. Widgets that do not use the background always get
                // null.
                widget.ShowBackground(widget.UsesBackground ? path : null, kind);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            ErrorMessage = Text.Get("Screens_BackgroundReadFailed");
        }
    }

    private WidgetGroup? _designGroup;

    /// <summary>Shows or hides each widget for the chosen tab.</summary>
    /// <remarks>Done here rather than in XAML binding because the rule for which
    /// widget answers to which tab is one rule, and the XAML has none of its own.</remarks>
    public void ShowGroup(WidgetGroup? group)
    {
        // Stored so widgets placed later by Place follow the same tab.
        _designGroup = group;
        foreach (CanvasWidgetViewModel widget in Widgets)
        {
            widget.IsShownOnCanvas = WidgetCatalog.IsShownWhileDesigning(widget.Kind, group);
            if (!widget.IsShownOnCanvas)
            {
                // A hidden widget is deselected so the editor never shows a widget the canvas does
                // not.
                widget.IsSelected = false;
            }
        }
        NotifySelection();
    }

    private void NotifySelection()
    {
        OnPropertyChanged(nameof(SelectedWidget));
        OnPropertyChanged(nameof(HasSelectedWidget));
    }

    /// <summary>Saves where a widget was left, after the visual pass has snapped it.</summary>
    [RelayCommand]
    private async Task CommitAsync(CanvasWidgetViewModel widget)
    {
        int version = _loadVersion;
        if (widget is null || Screen is null)
        {
            return;
        }

        try
        {
            // Clamped to the canvas before it is applied and saved, so what is shown and what is
            // stored agree. The canvas size is truncated to whole pixels.
            WidgetRect bounds = WidgetLayout.Clamp(widget.Bounds, (int)CanvasWidth, (int)CanvasHeight);
            widget.Apply(bounds);
            Result result = await _widgets.SaveBoundsAsync(widget.Id, bounds, CancellationToken.None).ConfigureAwait(true);
            if (result.IsFailure)
            {
                Say(version, ErrorText.For(result.Error));
                return;
            }

            ScreensLog.WidgetMoved(_logger, widget.Id, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            Say(version, null);
            _design.NotifyChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            ScreensLog.ScreensFailed(_logger, error);
            Say(version, Text.Get("Common_ChangeSaveFailed"));
        }
    }

    /// <summary>Puts the current time on every clock widget.</summary>
    private void UpdateClockWidgets()
    {
        // Computed once, so every clock on the canvas shows the same text.
        string now = ClockText.For(_clock.UtcNow);
        foreach (CanvasWidgetViewModel widget in Widgets)
        {
            if (widget.Kind == WidgetKind.CurrentTime)
            {
                widget.PreviewText = now;
            }
        }
    }
}
