using System.Threading;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;

using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;

using Text = Miletec.Features.Shared.Localization.Text;

namespace Miletec.Features.Welcome;

/// <summary>
/// The home page: who is expected, and the time of day — no more
/// than that, and plainly — above the rest of the workspace.
///
/// Both reads happen while the page is shown, through the platform's
/// contracts: the church's name is what the building has set down for it
/// (<see cref="IChurchDetails" />), and the time is the platform's
/// clock converted to the user's own time zone. Nothing is stored, and
/// nothing is the page's business.
///
/// The name appears when the building set it down, and not before: the
/// page has no contact with who holds the account, and a name saved to
/// the building must reach the home page that is already open
/// (<see cref="IChurchDetails.Changed" />). That is also why a name the
/// building will not tell cannot appear here, and none of this module's
/// code is who decides.
///
/// The two are read apart, and the clock does not wait for either.
/// A name that cannot be loaded must not stop the
/// clock: the building will not tell it to a member signed out, so the
/// slot stays empty for the length of that sign-in.
/// </summary>
public sealed partial class WelcomeViewModel : ObservableObject, IDisposable
{
    /// <summary>The interval at which the time of day is read again.</summary>
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);

    private readonly IClock _clock;
    private readonly IChurchDetails _church;
    private readonly ILogger<WelcomeViewModel> _logger;

    /// <summary>The host's context, when there is one to marshal to.</summary>
    private readonly SynchronizationContext? _uiContext;

    /// <summary>
    /// Created on the first Shown, not here, so a page that is built but never shown holds no
    /// timer.
    /// </summary>
    private DispatcherTimer? _ticker;
    /// <summary>
    /// Never reset: a load that failed or threw is not tried again for the life of this page.
    /// </summary>
    private bool _asked;
    private bool _disposed;

    /// <summary>
    /// The welcome — one page, one cool line beneath the title.
    /// </summary>
    [ObservableProperty]
    private string _tagline = Text.Get("Home_Tagline");

    /// <summary>
    /// The working instruction, in the tagline's place once a song is open.
    /// The sentence belongs to the practice surface and is wired by
    /// it; the home page calls it nothing of its own.
    /// </summary>
    [ObservableProperty]
    private string _prompt = Text.Get("Home_Prompt");

    /// <summary>The greeting for this moment of the day.</summary>
    [ObservableProperty]
    private string _greeting = string.Empty;

    /// <summary>Today's date, as the interface's language writes it.</summary>
    [ObservableProperty]
    private string _dateLine = string.Empty;

    /// <summary>
    /// The time of day. It shows no seconds: a clock that ticks what it
    /// says does not hold still for the reader, and this page holds still.
    /// </summary>
    [ObservableProperty]
    private string _timeLine = string.Empty;

    /// <summary>
    /// The name of the church whose building this is, or <see langword="null" />
    /// when the building has not been told one — between setups, or because a
    /// reading failed; the page then shows none, and says nothing about why.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChurchName))]
    private string? _churchName;

    /// <summary>
    /// Builds the page.
    ///
    /// It raises nothing in its constructor: the
    /// clock's first reading is taken here because that costs nothing beside
    /// its sibling, and the name's is not — it begins when the page is shown.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="clock" />, <paramref name="church" /> or
    /// <paramref name="logger" /> is <see langword="null" />.
    /// </exception>
    public WelcomeViewModel(
        IClock clock,
        IChurchDetails church,
        ILogger<WelcomeViewModel> logger)
    {
        // All three checks run before anything is read or subscribed, so a null argument leaves no
        // handler on the church.
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _church = church ?? throw new ArgumentNullException(nameof(church));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Whatever context the constructing thread has is the one Changed is posted to; built with
        // none, events are handled on the thread that raised them.
        _uiContext = SynchronizationContext.Current;

        StartedAtUtc = clock.UtcNow;
        Refresh();
        // Whatever name the building has already told is shown at once.
        ShowChurch();

        // A save lands where this page is already open;
        // an event that fires from off the page's thread is posted there.
        _church.Changed += OnChurchChanged;

        WelcomeLog.Initialised(_logger, StartedAtUtc);
    }

    /// <summary>When the home page was opened — its lifetime can be read.</summary>
    public DateTimeOffset StartedAtUtc { get; }

    /// <summary>True when the building has set down a name to welcome.</summary>
    public bool HasChurchName => !string.IsNullOrWhiteSpace(ChurchName);

    /// <summary>
    /// Writes what the clock says today, converted to the user's own time
    /// zone — the page's words are built where they are shown.
    /// </summary>
    public void Refresh()
    {
        // Read once, so the words and the time cannot come from two moments
        // that happened to straddle a change of second (and, now and then, a
        // change of day).
        var local = TimeZoneInfo.ConvertTime(_clock.UtcNow, TimeZoneInfo.Local);

        // The generated setters skip notification when the text is unchanged, so most ticks notify
        // nothing until the minute turns.
        Greeting = HomeWords.Greeting(local);
        DateLine = HomeWords.DateLine(local);
        TimeLine = HomeWords.TimeLine(local);
    }

    // -------------------------------------------------------------------
    //  DISPOSAL
    // -------------------------------------------------------------------

    /// <summary>
    /// Stops the ticking clock and stops listening for the church's name.
    ///
    /// Named by the workspace host's contract: it disposes the services it
    /// builds, and a clock that outlives the page is the platform's standing
    /// habit to prevent.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first, so a Changed already under way, or a post already queued, finds it and does
        // nothing.
        _disposed = true;
        _church.Changed -= OnChurchChanged;
        // Null when the page was never shown. ShownAsync checks the flag, so no timer is started
        // after this.
        _ticker?.Stop();
    }

    // -------------------------------------------------------------------
    //  THE PAGE
    // -------------------------------------------------------------------

    /// <summary>
    /// Starts the page's moving parts — and exactly once.
    ///
    /// The workspace host clears a section's view cache when a switch fails
    /// partway, so a page built once on a switch can be built again on the
    /// next one. That must not mean a second clock ticking above the first.
    /// </summary>
    [RelayCommand]
    private async Task ShownAsync()
    {
        // DispatcherTimer binds to the calling thread's dispatcher, so this must run on the page's
        // thread. Background priority lets input and rendering go first; a one-second tick keeps
        // the shown minute at most a second late.
        if (_ticker is null && !_disposed)
        {
            _ticker = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TickInterval,
            };
            // This handler is never removed; Stop in Dispose is what ends the ticks.
            _ticker.Tick += (_, _) => Refresh();
            _ticker.Start();
        }

        // Refresh at once: a tick interval later would leave the page
        // showing a moment that is already gone.
        Refresh();

        // Asked once, and only while nothing is known: carrying a name
        // through a workspace switch is the cache's job, not this page's.
        if (_asked || _church.Name is not null)
        {
            return;
        }

        // Set before the await, so a second Shown while the first load is still pending does not
        // start another.
        _asked = true;

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so ShowChurch sets the bound
            // property on the page's thread. The load is not cancelled when the page is disposed.
            var result = await _church.LoadAsync(CancellationToken.None).ConfigureAwait(true);

            if (result.IsFailure)
            {
                // Only the error's code is logged.
                WelcomeLog.ChurchNameUnavailable(_logger, result.Error.Code);
            }

            // Whether or not anything came back: a name the building would
            // not tell today (a member signed out, or no building open) is
            // not a name, and the page shows none.
            ShowChurch();
        }
        catch (Exception exception)
        {
            // Swallowed after logging, so the command never faults and the clock it started keeps
            // ticking.
            WelcomeLog.ShownFailed(_logger, exception);
        }
    }

    /// <summary>What the building will tell the church's name is, today.</summary>
    private void ShowChurch()
    {
        var name = _church.Name;
        // A whitespace-only name counts as none, as HasChurchName does; null is the single value
        // for no name.
        ChurchName = string.IsNullOrWhiteSpace(name) ? null : name;
    }

    private void OnChurchChanged(object? sender, EventArgs e)
    {
        // Dispose unsubscribes, but a raise already under way when it ran can still arrive here.
        if (_disposed)
        {
            return;
        }

        if (_uiContext is null)
        {
            // No host to marshal to (a test, or an app built without a
            // dispatcher): listen on the sender's own thread.
            ShowChurch();
            return;
        }

        // Post queues and returns at once, even when raised on the page's own thread. The static
        // lambda takes the page through state instead of capturing it.
        _uiContext.Post(static state =>
        {
            var self = (WelcomeViewModel)state!;

            // The page may have been disposed before the post arrives.
            if (!self._disposed)
            {
                self.ShowChurch();
            }
        }, this);
    }
}
