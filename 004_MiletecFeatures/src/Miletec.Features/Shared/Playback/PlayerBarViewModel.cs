/*
 * The player bar mirrors one media player. Each Changed or Moved event from the playback runs
 * Refresh, which copies position and volume into bindable properties and raises change notices for
 * the derived labels and glyphs. Edits going the other way, from the slider, the volume control or
 * the commands, reach the playback through Guard, which logs a failure instead of letting it
 * escape. A _reading flag marks Refresh's own writes so they are not sent back as seeks or volume
 * changes. The meter timer runs only while the current media plays.
 */
using System;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Output;

namespace Miletec.Features.Shared.Playback;

/// <summary>
///     The player bar. It follows the one player through Changed/Moved events,
///     and it pulls its meter at 66 ms only while the media plays.
/// </summary>
/// <remarks>
///     The bar reads <see cref="IOutputController.IsPlaced" /> to tell whether a
///     picture has a media widget to appear on. The controller's <c>Changed</c>
///     event is the signal this bar uses to ask again.
/// </remarks>
public sealed partial class PlayerBarViewModel : ObservableObject
{
    private readonly IMediaPlayback _playback;
    private readonly IOutputController _outputs;
    private readonly ILogger<PlayerBarViewModel> _logger;
    private readonly IAudioMeters _meters;
    private readonly DispatcherTimer _meterTimer;
    /// <summary>
    /// True only inside Refresh while it copies the playback's status into Position and Volume; the
    /// change handlers check it so those copies do not echo back to the playback as a seek or a
    /// volume change.
    /// </summary>
    private bool _reading;

    /// <summary>The level of whatever the player is sending out right now.</summary>
    public MeterViewModel Meter { get; } = new("media");

    /// <summary>'meters' is injected, so the bar is testable against a fake.</summary>
    public PlayerBarViewModel(
        IMediaPlayback playback,
        IOutputController outputs,
        IAudioMeters meters,
        ILogger<PlayerBarViewModel> logger)
    {
        _playback = playback ?? throw new ArgumentNullException(nameof(playback));
        _outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _meters = meters ?? throw new ArgumentNullException(nameof(meters));
        // A 66 ms interval is about 15 meter reads a second. Refresh starts and stops this timer
        // from the current media, so it does not run while nothing plays.
        _meterTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(66)
        };
        // The read goes through Guard, so a failing meter read is logged and the next tick still
        // tries again.
        _meterTimer.Tick += (_, _) => Guard(() => Meter.Read(_meters));
        _playback.Changed += (_, _) => Refresh();
        _playback.Moved += (_, _) => Refresh();
        // Only Detail and HasProblem consult IsPlaced, so a change in output placement re-raises
        // just those two.
        _outputs.Changed += (_, _) => { OnPropertyChanged(nameof(Detail)); OnPropertyChanged(nameof(HasProblem)); };
        // Brings the bar in line with whatever the player already holds, and starts the meter if
        // that media already plays.
        Refresh();
    }

    public bool HasMedia => _playback.Current is not null;

    public string Title => _playback.Current?.Name ?? string.Empty;

    public string Glyph => _playback.Current?.Kind switch
    {
        MediaKind.Video => "\uE714",
        MediaKind.Audio => "\uE8D6",
        _ => "\uEB9F"
    };

    public string Detail
    {
        get
        {
            LiveMedia? media = _playback.Current;
            if (media is null) return string.Empty;
            // A picture with no media widget placed is reported ahead of every playback state,
            // even Failed.
            if (media.HasPicture && !_outputs.IsPlaced(Core.Screens.WidgetKind.Media))
            {
                return Text.Get("Player_NoMediaWidget");
            }

            // The first matching arm wins, so Failed beats silence and silence beats Opening or
            // Ended; a playing video that is Opening but not heard in the room reads
            // Player_NotHeard. Any kind other than Image or Video, Audio included, falls to
            // Player_Sound.
            return (media.Kind, _playback.Status.State) switch
            {
                (_, PlaybackState.Failed) => Text.Get("Player_Failed"),
                _ when IsSilentInRoom => Text.Get("Player_NotHeard"),
                (_, PlaybackState.Opening) => Text.Get("Player_Loading"),
                (_, PlaybackState.Ended) => Text.Get("Player_Ended"),
                (MediaKind.Image, _) => Text.Get("Player_Picture"),
                (MediaKind.Video, _) => Text.Get("Player_Video"),
                _ => Text.Get("Player_Sound")
            };
        }
    }

    /// <summary>True while something the user pointed the bar at cannot be seen or heard.</summary>
    public bool HasProblem
    {
        get
        {
            LiveMedia? media = _playback.Current;
            if (media is null) return false;
            // These are the same three conditions Detail checks first, so HasProblem is true
            // exactly when Detail shows the failure, missing-widget or not-heard text.
            if (_playback.Status.State == PlaybackState.Failed) return true;
            if (media.HasPicture && !_outputs.IsPlaced(Core.Screens.WidgetKind.Media)) return true;
            return IsSilentInRoom;
        }
    }

    private bool IsSilentInRoom
    {
        get
        {
            LiveMedia? media = _playback.Current;
            // Media whose Plays is false never counts as silent, whatever IsHeardInRoom says.
            return media is not null && media.Plays && !_playback.IsHeardInRoom;
        }
    }

    public bool CanControl
    {
        get
        {
            LiveMedia? media = _playback.Current;
            return media is not null
                && media.Plays
                && _playback.Status.State != PlaybackState.Failed;
        }
    }

    public bool IsPlaying => _playback.Status.IsPlaying;

    public string PlayGlyph => IsPlaying ? "\uE769" : "\uE768";

    public string PlayLabel => IsPlaying ? Text.Get("Player_Pause") : Text.Get("Player_Play");

    /// <summary>
    /// Floored at 0.001 s so the slider's range stays above zero; an unknown or zero duration gives
    /// a range of 0 to 0.001. DurationLabel still shows the raw duration.
    /// </summary>
    public double Duration => Math.Max(0.001, _playback.Status.Duration.TotalSeconds);

    public string PositionLabel => PlaybackRules.FormatTime(TimeSpan.FromSeconds(Position));

    public string DurationLabel => PlaybackRules.FormatTime(_playback.Status.Duration);

    public bool IsMuted => _playback.Status.IsMuted;

    /// <summary>
    /// Muted or at zero picks the first glyph whatever the level; otherwise the level picks a band,
    /// so 0.5 fails the 0.34 test, passes the 0.67 test and shows the third glyph.
    /// </summary>
    public string VolumeGlyph => IsMuted || Volume <= 0 ? "\uE74F"
        : Volume < 0.34 ? "\uE993"
        : Volume < 0.67 ? "\uE994"
        : "\uE995";

    public string MuteLabel => IsMuted ? Text.Get("Player_Unmute") : Text.Get("Player_Mute");

    public bool IsRepeating => _playback.Status.Repeat == RepeatMode.One;

    public string RepeatGlyph => IsRepeating ? "\uE8ED" : "\uE8EE";

    public string RepeatLabel => IsRepeating ? Text.Get("Player_RepeatOn") : Text.Get("Player_RepeatOff");

    /// <summary>
    ///     The position slider. Updating the value from the clock must not seek back at the engine,
    ///     and dragging must not be fought by the clock either.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PositionLabel))]
    private double _position;

    [ObservableProperty] private bool _isScrubbing;

    [ObservableProperty] private double _volume;

    partial void OnPositionChanged(double value)
    {
        // Neither Refresh's copy nor each step of a drag seeks; a drag seeks once, on release, in
        // OnIsScrubbingChanged.
        if (_reading || IsScrubbing) return;
        Guard(() => _playback.Seek(TimeSpan.FromSeconds(value)));
    }

    partial void OnIsScrubbingChanged(bool value)
    {
        // Only the end of a drag seeks, to where the drag left Position; starting a drag does
        // nothing.
        if (value || _reading) return;
        Guard(() => _playback.Seek(TimeSpan.FromSeconds(Position)));
    }

    partial void OnVolumeChanged(double value)
    {
        // Raised before the _reading check, because Refresh's writes change Volume too and the
        // glyph must follow them.
        OnPropertyChanged(nameof(VolumeGlyph));
        if (_reading) return;
        Guard(() => _playback.SetVolume(value));
    }

    [RelayCommand]
    private void TogglePlay() => Guard(_playback.TogglePlay);

    [RelayCommand]
    private void ToggleMute() => Guard(_playback.ToggleMute);

    [RelayCommand]
    private void ToggleRepeat() => Guard(() => _playback.SetRepeat(PlaybackRules.NextRepeat(_playback.Status.Repeat)));

    [RelayCommand]
    private void Clear() => Guard(_playback.Clear);

    private void Refresh()
    {
        PlaybackStatus status = _playback.Status;
        // The finally clears the flag even if a setter throws; left set, every later slider or
        // volume edit would be dropped.
        _reading = true;
        try
        {
            // During a drag the clock leaves Position alone so the thumb is not pulled back under
            // the user.
            if (!IsScrubbing) Position = status.Position.TotalSeconds;
            Volume = status.Volume;
        }
        finally
        {
            _reading = false;
        }

        OnPropertyChanged(nameof(HasMedia));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Glyph));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(HasProblem));
        OnPropertyChanged(nameof(CanControl));
        OnPropertyChanged(nameof(IsPlaying));
        OnPropertyChanged(nameof(PlayGlyph));
        OnPropertyChanged(nameof(PlayLabel));
        OnPropertyChanged(nameof(Duration));
        OnPropertyChanged(nameof(DurationLabel));
        OnPropertyChanged(nameof(IsMuted));
        OnPropertyChanged(nameof(VolumeGlyph));
        OnPropertyChanged(nameof(MuteLabel));
        OnPropertyChanged(nameof(IsRepeating));
        OnPropertyChanged(nameof(RepeatGlyph));
        OnPropertyChanged(nameof(RepeatLabel));

        LiveMedia? media = _playback.Current;
        if (media is not null && media.Plays)
        {
            _meterTimer.Start();
        }
        else
        {
            _meterTimer.Stop();
            // Stopping the timer alone would leave the last level on the bar, so the meter is told
            // there is no signal.
            Meter.Show(null);
        }
    }

    /// <summary>
    /// Catches every exception from a playback call or meter read and logs it, so it never reaches
    /// the binding, command or timer that triggered it.
    /// </summary>
    private void Guard(Action control)
    {
        try
        {
            control();
        }
        catch (Exception exception)
        {
            PlaybackLog.ControlFailed(_logger, exception);
        }
    }
}
