/*
 * Keeps the stored screen design shown on the attached displays and on NDI feeds. Design,
 * church-profile and display events run a full pass through SyncAsync and ReconcileAsync, which
 * reloads screens and widgets, closes, moves or opens windows, matches the senders, composes each
 * screen and then calls Push. Live-content events only call Push, which redraws from the last
 * composed list without reading the repositories. State lives in the driven, streamed, held and
 * composed collections, and event handlers are sent back to the first synchronization context
 * captured. A failed pass marks the outputs stale and retries with a growing pause, while timers
 * poll health and redraw clocks until Dispose cancels the lifetime token.
 */
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Screens;
using Miletec.Core.Settings;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// Takes the stored design to the real displays. It watches which displays are
/// connected, keeps one plain window on each that a screen wants, shares the screens
/// that carry an enabled NDI widget, and shows each the scene composed for it.
/// </summary>
public sealed class OutputController : IOutputController, IDisposable
{
    private readonly IScreenRepository _screens;
    private readonly IScreenWidgetRepository _widgets;
    private readonly IBackgroundRepository _backgrounds;
    private readonly IMediaStore _media;
    private readonly IDisplayCatalog _displays;
    private readonly IDisplaySurfaces _surfaces;
    private readonly INdiSenders _senders;
    private readonly IChurchProfileStore _church;
    private readonly IScreenDesignSignal _design;
    private readonly ILiveOutput _live;
    private readonly ICountdownTimer _countdown;
    private readonly IStageNotes _notes;
    private readonly ILiveScripture _scripture;
    private readonly IMediaPlayback _playback;
    private readonly IClock _clock;
    private readonly ILogger<OutputController> _logger;
    /// <summary>
    /// Open windows keyed by screen id. Entries are added in ReconcileAsync and removed by Close or
    /// CloseAll, so LiveCount also counts held screens whose window stays open.
    /// </summary>
    private readonly Dictionary<long, Driven> _driven = new();
    /// <summary>
    /// Open NDI senders keyed by screen id, kept in line with the screens by Stream.
    /// </summary>
    private readonly Dictionary<long, Streamed> _streamed = new();
    /// <summary>
    /// Screens held by SetSending; they keep their window and feed but are drawn with the showing
    /// flag off.
    /// </summary>
    private readonly HashSet<long> _stopped = [];
    /// <summary>
    /// The last pass's compose results, which Push redraws between passes.
    /// </summary>
    private IReadOnlyList<Composed> _composed = [];
    private IReadOnlyList<OutputScreen> _states = [];
    /// <summary>
    /// Set the first time any feed is wanted or open, so CanStream only reflects the send library
    /// after that.
    /// </summary>
    private bool _networkAsked;
    /// <summary>
    /// While a pass runs, any further SyncAsync call only sets _syncAgain, so the running loop does
    /// one more pass instead of a second pass running alongside it.
    /// </summary>
    private bool _syncing;
    private bool _syncAgain;
    private bool _disposed;
    /// <summary>
    /// Set by a failed pass, and cleared with the retry count once a later pass completes.
    /// </summary>
    private bool _stale;
    /// <summary>
    /// Allows at most one pending retry pause at a time.
    /// </summary>
    private bool _retrying;
    /// <summary>
    /// Set by WatchHealthAsync before its first await, so the two timers start once.
    /// </summary>
    private bool _watching;
    private SynchronizationContext? _home;
    private int _homeThread;
    private int _retries;
    /// <summary>
    /// Screens whose last draw threw, so each one logs once until it draws again.
    /// </summary>
    private readonly HashSet<long> _failing = [];
    /// <summary>
    /// Cancelled by Dispose, which ends both timers and any pending retry pause.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();

    /// <summary>
    /// Starts true; only Enable and Disable change it.
    /// </summary>
    public bool IsEnabled { get; private set; } = true;

    /// <summary>How long a failed pass waits before the next try, doubling each time.</summary>
    internal TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Ceiling for RetryWait, so repeated failures never wait longer than this.
    /// </summary>
    internal TimeSpan MaxRetryDelay { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Read when the health timer is created, so changing it afterwards does not affect a timer
    /// that is already running.
    /// </summary>
    internal TimeSpan HealthPoll { get; set; } = TimeSpan.FromSeconds(2);

    public OutputController(
        IScreenRepository screens,
        IScreenWidgetRepository widgets,
        IBackgroundRepository backgrounds,
        IMediaStore media,
        IDisplayCatalog displays,
        IDisplaySurfaces surfaces,
        INdiSenders senders,
        IChurchProfileStore church,
        IScreenDesignSignal design,
        ILiveOutput live,
        ICountdownTimer countdown,
        IStageNotes notes,
        ILiveScripture scripture,
        IMediaPlayback playback,
        IClock clock,
        ILogger<OutputController> logger)
    {
        _screens = screens ?? throw new ArgumentNullException(nameof(screens));
        _widgets = widgets ?? throw new ArgumentNullException(nameof(widgets));
        _backgrounds = backgrounds ?? throw new ArgumentNullException(nameof(backgrounds));
        _media = media ?? throw new ArgumentNullException(nameof(media));
        _displays = displays ?? throw new ArgumentNullException(nameof(displays));
        _surfaces = surfaces ?? throw new ArgumentNullException(nameof(surfaces));
        _senders = senders ?? throw new ArgumentNullException(nameof(senders));
        _church = church ?? throw new ArgumentNullException(nameof(church));
        _design = design ?? throw new ArgumentNullException(nameof(design));
        _live = live ?? throw new ArgumentNullException(nameof(live));
        _countdown = countdown ?? throw new ArgumentNullException(nameof(countdown));
        _notes = notes ?? throw new ArgumentNullException(nameof(notes));
        _scripture = scripture ?? throw new ArgumentNullException(nameof(scripture));
        _playback = playback ?? throw new ArgumentNullException(nameof(playback));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Captures the constructing thread's context if it has one, so later events can be posted
        // back to it.
        CaptureHome();

        // Design, profile and display events run a full pass; live content, countdown, notes,
        // scripture and playback events only redraw. Dispose removes the same eight handlers.
        _design.Changed += OnConfigurationChanged;
        _displays.Changed += OnDisplaysChanged;
        _live.Changed += OnMomentChanged;
        _countdown.Changed += OnMomentChanged;
        _notes.Changed += OnMomentChanged;
        _scripture.Changed += OnMomentChanged;
        _playback.Changed += OnMomentChanged;
        _church.Changed += OnConfigurationChanged;
    }

    public event EventHandler? Changed;

    public int LiveCount => _driven.Count;

    /// <summary>False once sending has been asked and the send library could not start.</summary>
    public bool CanStream => !_networkAsked || _senders.IsAvailable;

    public int StreamCount => _streamed.Count;

    public IReadOnlyList<OutputScreen> Screens => _states;

    /// <summary>
    /// Whether any screen composes this kind right now.
    /// </summary>
    public bool IsPlaced(WidgetKind kind) => _composed.Any(item => item.Widgets.Any(widget => widget.Kind == kind));

    /// <summary>Holds a screen's displayed output back, or takes it off the hold.</summary>
    /// <remarks>
    /// This changes what the room sees at once, so it never waits: the open scenes are
    /// redrawn now and the windows follow on the next pass.
    /// </remarks>
    public void SetSending(long screenId, bool sending)
    {
        // Remove returns true only when the screen was held, and Add only when it was not, so a
        // call that changes nothing returns without logging or syncing.
        if (!(sending ? _stopped.Remove(screenId) : _stopped.Add(screenId)))
        {
            return;
        }

        OutputLog.ScreenSending(_logger, screenId, sending);
        // Redraws at once through the same path that content changes take.
        OnMomentChanged(this, EventArgs.Empty);
        // Reported as sending only if outputs are enabled and a window is open; for example,
        // releasing a screen whose display is missing leaves IsSending false.
        _states = [.. _states.Select(state => state.Id == screenId
            ? state with { IsSending = sending && IsEnabled && _driven.ContainsKey(screenId) }
            : state)];
        Changed?.Invoke(this, EventArgs.Empty);
        // The full pass is started but not awaited.
        _ = SyncAsync(CancellationToken.None);
    }

    public void Enable()
    {
        // Avoids a second log line and a needless pass when already enabled.
        if (IsEnabled)
        {
            return;
        }

        IsEnabled = true;
        OutputLog.OutputsEnabled(_logger);
        _ = SyncAsync(CancellationToken.None);
    }

    public void Disable()
    {
        // Closes every window now; the following pass plans no windows while disabled, so none
        // reopen. Senders are left open and receive scenes drawn with the showing flag off.
        IsEnabled = false;
        CloseAll();
        OutputLog.OutputsDisabled(_logger);
        Changed?.Invoke(this, EventArgs.Empty);
        _ = SyncAsync(CancellationToken.None);
    }

    public async Task SyncAsync(CancellationToken cancellationToken)
    {
        if (_disposed)
        {
            return;
        }

        // The constructor may have run where no context was current, so capturing is
        // tried again here.
        CaptureHome();

        // Timers start on the first pass rather than in the constructor.
        if (!_watching)
        {
            WatchHealthAsync();
            _ = KeepTimeAsync();
        }

        // Coalesces overlapping calls into an extra loop of the running pass.
        if (_syncing)
        {
            _syncAgain = true;
            return;
        }

        _syncing = true;
        try
        {
            do
            {
                _syncAgain = false;
                // Resumes on the captured context, so the collections are updated on the caller's
                // thread.
                await ReconcileAsync(cancellationToken).ConfigureAwait(true);
            }
            while (_syncAgain && !_disposed);

            // Only a pass that completes after a failure logs recovery and restarts the backoff
            // from the first delay.
            if (_stale && !_disposed)
            {
                _stale = false;
                _retries = 0;
                OutputLog.OutputRecovered(_logger);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Any other failure marks outputs stale and schedules a retry; cancellation is
            // ignored.
            MarkStale(exception);
        }
        finally
        {
            // Cleared even after a failure, so the next call can start a pass.
            _syncing = false;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first so passes awaiting a repository stop at their next disposed check.
        _disposed = true;
        _lifetime.Cancel();
        _lifetime.Dispose();

        _design.Changed -= OnConfigurationChanged;
        _displays.Changed -= OnDisplaysChanged;
        _live.Changed -= OnMomentChanged;
        _countdown.Changed -= OnMomentChanged;
        _notes.Changed -= OnMomentChanged;
        _scripture.Changed -= OnMomentChanged;
        _playback.Changed -= OnMomentChanged;
        _church.Changed -= OnConfigurationChanged;

        // Empties the composed list, so IsPlaced returns false and Push has nothing to draw.
        _composed = [];
        // Counts are read before the collections are cleared, so the shutdown log reports what was
        // open.
        var driven = _driven.Count;
        var streamed = _streamed.Count;
        CloseAll();
        _streamed.Clear();
        _senders.CloseAll();
        OutputLog.OutputsShutDown(_logger, driven, streamed);
    }

    private async Task ReconcileAsync(CancellationToken cancellationToken)
    {
        // Each await is followed by a disposed check, because Dispose can run while the repository
        // call is pending.
        var configured = Miletec.Core.Screens.ScreenValidation.Bounded(await _screens.ListAsync(cancellationToken).ConfigureAwait(true));
        if (_disposed)
        {
            return;
        }

        var attached = _displays.List();
        // When disabled, nothing is wanted, so the loop below closes every open window.
        var wanted = IsEnabled
            ? OutputPlan.Wanted(configured, attached)
            : new Dictionary<long, OutputAssignment>();

        // A hold is dropped only once its screen is no longer configured.
        _stopped.RemoveWhere(id => configured.All(screen => screen.Id != id));

        // Snapshots the keys because Close removes entries from the same dictionary.
        foreach (var id in _driven.Keys.Where(id => !wanted.ContainsKey(id)).ToList())
        {
            Close(id);
        }

        // Widgets are loaded for every configured screen, not only those with a display, because
        // feeds and room sound depend on all of them.
        var placed = new Dictionary<long, IReadOnlyList<ScreenWidget>>();
        foreach (var screen in configured)
        {
            placed[screen.Id] = await _widgets.ListAsync(screen.Id, cancellationToken).ConfigureAwait(true);
            if (_disposed)
            {
                return;
            }
        }

        // Runs whether or not outputs are enabled.
        Stream(configured, placed);
        // Only widgets on screens that are not held count towards what the room hears.
        _playback.SetHeardInRoom(MediaSound.HeardInRoom(configured
            .Where(screen => !_stopped.Contains(screen.Id))
            .Select(screen => placed[screen.Id])));

        var composed = new List<Composed>();
        foreach (var screen in configured)
        {
            // Screens with no planned display get no window; any earlier window was closed above.
            if (!wanted.TryGetValue(screen.Id, out var place))
            {
                continue;
            }

            // An open window is moved when its display differs and is otherwise left alone, never
            // reopened.
            if (_driven.TryGetValue(screen.Id, out var driven))
            {
                if (!OutputPlan.IsSamePlace(driven.Display, place.Display))
                {
                    _surfaces.Move(driven.Handle, place.Display);
                    driven.Display = place.Display;
                    OutputLog.OutputMoved(_logger, screen.Id, place.Display.Width, place.Display.Height);
                }

                continue;
            }

            // When Open returns null no entry is stored, so the next pass tries again and HealthOf
            // reports Off meanwhile.
            if (_surfaces.Open(place.Display) is { } handle)
            {
                _driven[screen.Id] = new(handle, place.Display);
                OutputLog.OutputOpened(_logger, screen.Id, place.Display.Width, place.Display.Height);
            }
        }

        // True when a Multiview screen has an open window; every fixed screen must then be
        // composed so it can appear as a tile.
        var watching = configured.Any(screen => screen.IsMultiview && _driven.ContainsKey(screen.Id));
        foreach (var screen in configured)
        {
            // Composition runs after windows are opened, so ComposeAsync sees this pass's windows.
            var item = await ComposeAsync(screen, placed[screen.Id], watching, cancellationToken).ConfigureAwait(true);
            if (item is not null)
            {
                composed.Add(item);
            }

            if (_disposed)
            {
                return;
            }
        }

        // Replaced only after the whole loop, so an early disposed return leaves the previous list
        // in place.
        _composed = composed;
        Push();

        // Only screens assigned a display get a state. Sending means an open window that is not
        // held, and display presence is an ordinal id match against the attached list.
        _states = [.. configured
            .Where(screen => screen.DisplayId is not null)
            .Select(screen => new OutputScreen(
                screen.Id,
                screen.Name,
                _driven.ContainsKey(screen.Id) && !_stopped.Contains(screen.Id),
                attached.Any(display => string.Equals(display.Id, screen.DisplayId, StringComparison.Ordinal)),
                true,
                HealthOf(screen.Id)))];
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Makes the set of shared feeds match the fixed screens that carry an enabled NDI
    /// widget, with the quality that widget chose.
    /// </summary>
    private void Stream(
        IReadOnlyList<Screen> configured,
        Dictionary<long, IReadOnlyList<ScreenWidget>> placed)
    {
        // Maps screen id to the normalized quality of its enabled NDI widget.
        var announced = new Dictionary<long, NdiQuality>();
        foreach (var screen in configured)
        {
            // Multiview screens never get a feed.
            if (screen.IsMultiview || !placed.TryGetValue(screen.Id, out var widgets))
            {
                continue;
            }

            // Only the first NDI widget counts; if it is disabled, the screen's existing feed is
            // closed below.
            var ndi = widgets.FirstOrDefault(widget => widget.Kind == WidgetKind.NdiOutput);
            if (ndi is not null && ndi.NdiEnabled)
            {
                announced[screen.Id] = NdiQualities.Normalize(ndi.NdiQuality);
            }
        }

        // With nothing wanted and nothing open, the network is never marked as asked, so CanStream
        // stays true on setups without NDI.
        if (announced.Count == 0 && _streamed.Count == 0)
        {
            return;
        }

        _networkAsked = true;
        if (!_senders.IsAvailable)
        {
            // The send library could not start, so no sender is opened.
            return;
        }

        // Snapshots the keys because entries are removed inside the loop.
        foreach (var id in _streamed.Keys.Where(id => !announced.ContainsKey(id)).ToList())
        {
            if (_streamed.Remove(id, out var sender))
            {
                _senders.Close(sender.Handle);
                OutputLog.SourceClosed(_logger, id);
            }
        }

        foreach (var screen in configured)
        {
            if (!announced.TryGetValue(screen.Id, out var quality))
            {
                continue;
            }

            // The feed name follows the screen name, so renaming a screen renames its feed on the
            // next pass.
            var name = Miletec.Core.Output.NdiName.For(screen.Name);
            if (_streamed.TryGetValue(screen.Id, out var live))
            {
                // The stored name changes only when Rename succeeds, so a refused rename is tried
                // again on the next pass.
                if (!string.Equals(live.Name, name, StringComparison.Ordinal) && _senders.Rename(live.Handle, name))
                {
                    live.Name = name;
                    OutputLog.SourceRenamed(_logger, screen.Id);
                }

                // The same rule applies to quality: it is stored only when the sender accepts it.
                if (live.Quality != quality && _senders.SetQuality(live.Handle, quality))
                {
                    live.Quality = quality;
                    OutputLog.SourceQuality(_logger, screen.Id, quality);
                }

                continue;
            }

            // A null handle stores nothing, so opening is tried again on the next pass.
            if (_senders.Open(name, screen.CanvasWidth, screen.CanvasHeight, quality) is { } handle)
            {
                _streamed[screen.Id] = new(handle, name) { Quality = quality };
                OutputLog.SourceOpened(_logger, screen.Id, screen.CanvasWidth, screen.CanvasHeight);
            }
        }
    }

    private async Task<Composed?> ComposeAsync(
        Screen screen,
        IReadOnlyList<ScreenWidget> widgets,
        bool watching,
        CancellationToken cancellationToken)
    {
        // A tile on a Multiview wall is built on every pass whatever the screen is itself
        // showing.
        var watched = watching && !screen.IsMultiview;
        // A screen with no window, no feed and no Multiview to appear on is left out of the
        // composed list.
        if (!_driven.ContainsKey(screen.Id) && !_streamed.ContainsKey(screen.Id) && !watched)
        {
            return null;
        }

        string? backgroundPath = null;
        var backgroundKind = BackgroundKind.None;
        // The background is looked up on every pass; a missing item leaves no path and
        // BackgroundKind.None.
        if (screen.BackgroundItemId is { } itemId
            && await _backgrounds.FindItemAsync(itemId, cancellationToken).ConfigureAwait(true) is { } item)
        {
            backgroundPath = _media.ResolvePath(item.FileName);
            backgroundKind = item.Kind;
        }

        // The scene is transparent when any NDI widget on the screen asks for it.
        return new(screen, widgets, backgroundPath, backgroundKind,
            widgets.Any(widget => widget.Kind == WidgetKind.NdiOutput && widget.NdiTransparent));
    }

    private void Push()
    {
        if (_disposed)
        {
            return;
        }

        // Content is read once, so every screen in this redraw shows the same moment.
        var content = Content();
        var logo = _church.ResolvePath(BrandAsset.Logo);

        // Each fixed screen is built once and shown on its window, on its feed and as a
        // tile. A Multiview screen shows the tiles, or its empty scene while held.
        var tiles = new List<MultiviewTile>();
        // Fixed screens are drawn first so the tile list is complete before any Multiview screen
        // is composed from it.
        foreach (var composed in _composed)
        {
            if (composed.Screen.IsMultiview)
            {
                continue;
            }

            try
            {
                // The showing flag is off while outputs are disabled or the screen is held; a
                // scene is still built and shown.
                var scene = SceneBuilder.Build(
                    composed.Screen,
                    composed.Widgets,
                    content,
                    composed.BackgroundPath,
                    composed.BackgroundKind,
                    IsEnabled && !_stopped.Contains(composed.Screen.Id),
                    logo,
                    composed.Transparent);
                // Every fixed scene becomes a tile, including held screens and screens with
                // neither window nor feed.
                tiles.Add(new(composed.Screen.Name, scene));
                if (_driven.TryGetValue(composed.Screen.Id, out var driven))
                {
                    _surfaces.Show(driven.Handle, scene);
                }
                if (_streamed.TryGetValue(composed.Screen.Id, out var streamed))
                {
                    _senders.Show(streamed.Handle, scene);
                }

                // A successful draw clears the failure mark, so a later failure is logged again.
                _failing.Remove(composed.Screen.Id);
            }
            catch (Exception exception)
            {
                // One screen's failure is recorded and the loop continues with the rest.
                ScreenFailed(composed.Screen.Id, exception);
            }
        }

        foreach (var composed in _composed)
        {
            // A Multiview screen is only drawn into its own window; it never gets a feed.
            if (!composed.Screen.IsMultiview || !_driven.TryGetValue(composed.Screen.Id, out var driven))
            {
                continue;
            }

            try
            {
                // When held or disabled, the Multiview window shows its own scene with no widgets
                // and no background instead of the tiles.
                var scene = IsEnabled && !_stopped.Contains(composed.Screen.Id)
                    ? Multiview.Compose(composed.Screen.CanvasWidth, composed.Screen.CanvasHeight, tiles)
                    : SceneBuilder.Build(composed.Screen, [], content, null, BackgroundKind.None, false, logo, false);
                _surfaces.Show(driven.Handle, scene);
                _failing.Remove(composed.Screen.Id);
            }
            catch (Exception exception)
            {
                ScreenFailed(composed.Screen.Id, exception);
            }
        }
    }

    /// <summary>One line per screen, until it draws again.</summary>
    private void ScreenFailed(long screenId, Exception exception)
    {
        // Add returns false for a screen already failing, which suppresses repeated log lines.
        if (_failing.Add(screenId))
        {
            OutputLog.ScreenFailed(_logger, screenId, exception);
        }
    }

    private void MarkStale(Exception exception)
    {
        if (_disposed)
        {
            return;
        }

        // Only the first failure after a good pass is logged.
        if (!_stale)
        {
            _stale = true;
            OutputLog.OutputFailed(_logger, exception);
        }

        // States are kept but flagged as not current until a pass completes.
        _states = [.. _states.Select(state => state with { IsCurrent = false })];
        Changed?.Invoke(this, EventArgs.Empty);

        // A failed pass tries again on its own after a pause.
        _ = RetryLaterAsync();
    }

    private async Task RetryLaterAsync()
    {
        // A failure during an existing pause schedules nothing more.
        if (_retrying || _disposed)
        {
            return;
        }

        _retrying = true;
        // Uses the count before the increment, so the first retry waits exactly RetryDelay.
        var wait = RetryWait(_retries, RetryDelay, MaxRetryDelay);
        _retries++;
        try
        {
            await Task.Delay(wait, _lifetime.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation by Dispose ends the retry without syncing.
            return;
        }
        finally
        {
            // Cleared before the sync below, so a failure in that pass can schedule the next
            // retry.
            _retrying = false;
        }

        await SyncAsync(CancellationToken.None).ConfigureAwait(true);
    }

    /// <summary>The pause before the next try: the start, doubled per failure, never longer than the ceiling.</summary>
    internal static TimeSpan RetryWait(int retries, TimeSpan first, TimeSpan max)
    {
        // With a 10-second start and a one-minute ceiling, retries 0, 1 and 2 give 10, 20 and 40
        // seconds, and retry 3 gives 80, capped to 60. The clamp keeps the factor at most 65536.
        var growth = Math.Pow(2, Math.Clamp(retries, 0, 16));
        return TimeSpan.FromTicks((long)Math.Min(first.Ticks * growth, max.Ticks));
    }

    /// <summary>
    /// Checks each open surface against the machine and tells the room when its health
    /// changes. Runs on a timer; the changed signal is only raised when something
    /// actually differs from the last read.
    /// </summary>
    internal void ReadHealth()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // The lambda sets this flag; ToArray forces every state to be read before it is
            // checked.
            var changed = false;
            var states = _states.Select(state =>
            {
                var health = HealthOf(state.Id);
                if (health == state.Health)
                {
                    return state;
                }

                OutputLog.ScreenHealth(_logger, state.Id, health);
                changed = true;
                return state with { Health = health };
            }).ToArray();

            if (changed)
            {
                _states = states;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception exception)
        {
            // A failure here is logged only; it does not mark outputs stale or schedule a retry.
            OutputLog.OutputFailed(_logger, exception);
        }
    }

    /// <summary>
    /// Screens without an open window report Off.
    /// </summary>
    private DisplayHealth HealthOf(long screenId) =>
        _driven.TryGetValue(screenId, out var driven) ? _surfaces.Health(driven.Handle) : DisplayHealth.Off;

    /// <summary>Redraws each second while a screen shows the time, so its clock keeps going.</summary>
    private async Task KeepTimeAsync()
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(_lifetime.Token).ConfigureAwait(true))
            {
                // Redraws only while some composed screen has a current-time widget.
                if (IsPlaced(WidgetKind.CurrentTime))
                {
                    PushSafely();
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task WatchHealthAsync()
    {
        _watching = true;
        try
        {
            using var timer = new PeriodicTimer(HealthPoll);
            while (await timer.WaitForNextTickAsync(_lifetime.Token).ConfigureAwait(true))
            {
                ReadHealth();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Starts a full pass without awaiting it.
    /// </summary>
    private void Refresh() => SyncAsync(CancellationToken.None);

    /// <summary>
    /// Snapshots every live source plus clock text formatted from the current UTC time.
    /// </summary>
    private LiveContent Content() => new(
        _live.Current,
        ClockText.For(_clock.UtcNow),
        _countdown.State.Label,
        _notes.State.Display,
        _live.LinePair,
        _scripture.Current,
        _playback.Current);

    private void Close(long screenId)
    {
        // Ignores ids that have no open window.
        if (!_driven.Remove(screenId, out var driven))
        {
            return;
        }

        _surfaces.Close(driven.Handle);
        OutputLog.OutputClosed(_logger, screenId);
    }

    private void CloseAll()
    {
        // Clears windows only; senders are closed separately by Stream or Dispose.
        _driven.Clear();
        _surfaces.CloseAll();
        // Marks every state as not sending, since no window remains open.
        _states = [.. _states.Select(state => state with { IsSending = false })];
    }

    /// <summary>
    /// A window's handle and the display it is on; Display is updated when the window moves.
    /// </summary>
    private sealed class Driven(long handle, DisplayDevice display)
    {
        public long Handle { get; } = handle;

        /// <summary>The display the window is now occupying.</summary>
        public DisplayDevice Display { get; set; } = display;
    }

    /// <summary>
    /// Name and Quality are updated only after the sender accepts a change.
    /// </summary>
    private sealed class Streamed(long handle, string name)
    {
        public long Handle { get; } = handle;

        /// <summary>The name the network announces.</summary>
        public string Name { get; set; } = name;

        public NdiQuality Quality { get; set; }
    }

    /// <summary>
    /// The inputs Push needs to build one screen's scene without reading the repositories again.
    /// </summary>
    private sealed record Composed(
        Screen Screen,
        IReadOnlyList<ScreenWidget> Widgets,
        string? BackgroundPath,
        BackgroundKind BackgroundKind,
        bool Transparent);

    /// <summary>
    /// Remembers the context and thread of the first caller that has one.
    /// </summary>
    private void CaptureHome()
    {
        // Only the first context found is kept; later calls change nothing.
        if (_home is null)
        {
            if (SynchronizationContext.Current is { } context)
            {
                _home = context;
                _homeThread = Environment.CurrentManagedThreadId;
            }
        }
    }

    private void OnHome(Action action)
    {
        // Work that arrives off the captured thread is posted back to it; with nothing
        // captured, the application's dispatcher is used when it is not the current one.
        if (_home is not null && Environment.CurrentManagedThreadId != _homeThread)
        {
            // Posting runs the action later on the captured thread, not inline.
            _home.Post(static state => ((Action)state!)(), action);
            return;
        }

        // With nothing captured, falls back to the application dispatcher when called from another
        // thread.
        if (_home is null
            && Application.Current?.Dispatcher is { } dispatcher
            && !dispatcher.CheckAccess())
        {
            dispatcher.InvokeAsync(action);
            return;
        }

        // Already on the right thread, or no dispatcher exists, so the action runs inline.
        action();
    }

    /// <summary>
    /// Configuration changes need a full pass.
    /// </summary>
    private void OnConfigurationChanged(object? sender, EventArgs e) => OnHome(Refresh);

    /// <summary>
    /// Moment changes only redraw the already composed scenes.
    /// </summary>
    private void OnMomentChanged(object? sender, EventArgs e) => OnHome(PushSafely);

    /// <summary>Redraws what is open, logging a failure rather than passing it to the raiser.</summary>
    private void PushSafely()
    {
        // Keeps a drawing failure from reaching the event raiser or ending the clock timer.
        try
        {
            Push();
        }
        catch (Exception exception)
        {
            OutputLog.OutputFailed(_logger, exception);
        }
    }

    /// <summary>
    /// A change in attached displays can open, move or close windows, so it runs a full pass.
    /// </summary>
    private void OnDisplaysChanged(object? sender, EventArgs e) => OnHome(Refresh);
}
