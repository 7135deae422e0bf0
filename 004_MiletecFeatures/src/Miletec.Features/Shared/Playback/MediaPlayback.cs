using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Live;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Core.Primitives;

namespace Miletec.Features.Shared.Playback;

/// <summary>
/// The media item that is live, and the engine that plays it.
///
/// Only one media item is on at a time: showing a second one replaces the first. A picture
/// that goes live takes songs and verses off the screen, and a song or verse that goes live
/// takes a picture off in turn. Sound on its own leaves the words alone.
/// </summary>
public sealed class MediaPlayback : IMediaPlayback, IDisposable
{
    /// <summary>
    /// How often playback is read while an item plays. This keeps the position the screen
    /// shows up to date; four times a second is as often as a timeline needs it.
    /// </summary>
    private static readonly TimeSpan ReadEvery = TimeSpan.FromMilliseconds(250);

    private readonly IMediaEngine _engine;
    private readonly IMediaLibraryFiles _files;
    private readonly ILiveOutput _songs;
    private readonly ILiveScripture _scripture;
    private readonly ILogger<MediaPlayback> _logger;
    private readonly System.Windows.Threading.DispatcherTimer _reader;

    /// <summary>
    /// Which opening of the engine the item on is. A reader's report is only about the item
    /// that is on now when it carries this, so one a moment old, still queued as the next item
    /// goes on, cannot end that one.
    /// </summary>
    private long _generation;

    private bool _reportedFailure;
    private bool _disposed;
    private PlaybackStatus _status = new(PlaybackState.Empty, TimeSpan.Zero, TimeSpan.Zero, PlaybackRules.DefaultVolume, false, RepeatMode.Off);

    /// <summary>
    /// Whether this machine's sound goes to the room: the playback panel's toggle, and nothing
    /// else.
    /// </summary>
    public bool IsHeardInRoom { get; private set; } = true;

    public MediaPlayback(
        IMediaEngine engine,
        IMediaLibraryFiles files,
        ILiveOutput songs,
        ILiveScripture scripture,
        ILogger<MediaPlayback> logger)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _songs = songs ?? throw new ArgumentNullException(nameof(songs));
        _scripture = scripture ?? throw new ArgumentNullException(nameof(scripture));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _reader = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Background)
        { Interval = ReadEvery };
        // Background priority lets input and rendering go before a reading.
        _reader.Tick += (_, _) => Refresh();

        // A song or a verse that goes live takes the place of a picture on the screen.
        _songs.Changed += OnWordsChanged;
        _scripture.Changed += OnWordsChanged;
    }

    public event EventHandler? Changed;
    public event EventHandler? Moved;

    public LiveMedia? Current { get; private set; }

    public PlaybackStatus Status => _status;

    public Result Show(MediaAsset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);

        if (_disposed)
        {
            // Once disposed, every new item is refused.
            return Result.Failure(PlaybackRules.CannotOpen);
        }

        // The file may have gone since it was chosen; refusing and saying why is better than
        // projecting a blank.
        var path = _files.ResolvePath(asset.FileName);
        if (path is null)
        {
            PlaybackLog.Refused(_logger, asset.Id, PlaybackRules.FileMissing.Code);
            return Result.Failure(PlaybackRules.FileMissing);
        }

        var item = new LiveMedia(asset.Id, asset.Name, asset.Kind, asset.FileName, path);

        if (item.Plays)
        {
            // Opening replaces whatever the engine had open; repeat, volume and mute carry over.
            var opened = _engine.Open(path, new PlaybackSettings(_status.Repeat, _status.Volume, _status.IsMuted));
            if (opened.IsFailure)
            {
                PlaybackLog.Refused(_logger, asset.Id, opened.Error.Code);
                return Result.Failure(opened.Error);
            }

            // The number the engine gave this opening. Readings are matched against it from here
            // on.
            _generation = opened.Value;
            // Duration stays zero until the first reading brings the real one.
            _status = _status with { State = PlaybackState.Opening, Position = TimeSpan.Zero, Duration = TimeSpan.Zero };
            _reader.Start();
        }
        else
        {
            // A picture is not something that plays: there is nothing to open.
            _engine.Close();
            // Nothing is open, so no opening number is kept.
            _generation = 0;
            _reader.Stop();
            _status = _status with { State = PlaybackState.Empty, Position = TimeSpan.Zero, Duration = TimeSpan.Zero };
        }

        // Reset for each item, so a failure in the new item is logged once even if the last item
        // also failed.
        _reportedFailure = false;
        Current = item;

        // A picture replaces any song or verse on the screen; sound alone leaves them be.
        if (item.HasPicture)
        {
            // A picture with sound still takes the words off. Sound with no picture goes past
            // this.
            _songs.Clear();
            _scripture.Clear();
        }

        PlaybackLog.Shown(_logger, asset.Id, asset.Kind);
        // Changed is for a new item, Moved for a new position or setting. A new item changes both.
        Changed?.Invoke(this, EventArgs.Empty);
        Moved?.Invoke(this, EventArgs.Empty);
        return Result.Success();
    }

    public void TogglePlay()
    {
        // Play and pause are ignored until a reading has moved the item past Opening, and after it
        // has failed.
        if (Current is not { Plays: true } || _status.State is PlaybackState.Opening or PlaybackState.Failed)
        {
            return;
        }

        if (_status.IsPlaying)
        {
            _engine.Pause();
            Update(_status with { State = PlaybackState.Paused });
            return;
        }

        _engine.Play();
        // Playing again after the end starts from zero. The status says so at once instead of
        // showing the end until the next reading.
        var from = _status.State == PlaybackState.Ended ? TimeSpan.Zero : _status.Position;
        Update(_status with { State = PlaybackState.Playing, Position = from });
    }

    public void Seek(TimeSpan position)
    {
        if (Current is not { Plays: true })
        {
            return;
        }

        var clamped = PlaybackRules.ClampPosition(position, _status.Duration);
        _engine.Seek(clamped);

        // Winding back into an item that had played through leaves it paused, ready to be
        // played again.
        var state = _status.State == PlaybackState.Ended && clamped < _status.Duration
            ? PlaybackState.Paused
            : _status.State;

        Update(_status with { Position = clamped, State = state });
    }

    public void SetVolume(double volume)
    {
        var applied = PlaybackRules.ClampVolume(volume);
        _engine.SetVolume(applied);

        // Mute holds only at zero volume. Muted at 0, then a volume of 0.5 unmutes the engine.
        // Muted at 0 with another 0 stays muted.
        var muted = _status.IsMuted && applied <= 0;
        if (muted != _status.IsMuted)
        {
            _engine.SetMuted(muted);
        }

        Update(_status with { Volume = applied, IsMuted = muted });
    }

    public void ToggleMute()
    {
        var muted = !_status.IsMuted;
        _engine.SetMuted(muted);

        // Unmuting at silence would look like the control had done nothing.
        var volume = !muted && _status.Volume <= 0 ? PlaybackRules.DefaultVolume : _status.Volume;
        if (!volume.Equals(_status.Volume))
        {
            _engine.SetVolume(volume);
        }

        Update(_status with { IsMuted = muted, Volume = volume });
    }

    public void SetRepeat(RepeatMode repeat)
    {
        // A number cast to RepeatMode that names no member is ignored, so neither the engine nor
        // the status is given it.
        if (!Enum.IsDefined(repeat))
        {
            return;
        }

        _engine.SetRepeat(repeat);
        Update(_status with { Repeat = repeat });
    }

    public void SetHeardInRoom(bool heard)
    {
        // A repeat of the setting neither touches the engine nor logs.
        if (_disposed || heard == IsHeardInRoom)
        {
            return;
        }

        IsHeardInRoom = heard;
        _engine.SetHeardInRoom(heard);
        PlaybackLog.HeardInRoom(_logger, heard);

        Moved?.Invoke(this, EventArgs.Empty);
    }

    public void Clear()
    {
        if (Current is null)
        {
            return;
        }

        _engine.Close();
        _reader.Stop();
        _generation = 0;

        Current = null;
        _status = _status with { State = PlaybackState.Empty, Position = TimeSpan.Zero, Duration = TimeSpan.Zero };

        PlaybackLog.Cleared(_logger);
        Changed?.Invoke(this, EventArgs.Empty);
        Moved?.Invoke(this, EventArgs.Empty);
    }

    public void Withdraw(IReadOnlyCollection<string> fileNames)
    {
        ArgumentNullException.ThrowIfNull(fileNames);

        // Only the item that is on is taken off.
        if (Current is { } item && fileNames.Contains(item.FileName, StringComparer.OrdinalIgnoreCase))
        {
            Clear();
        }
    }

    // ——— ticking ————————————————————————————————————————————

    public void Refresh()
    {
        try
        {
            if (Current is not { Plays: true } item)
            {
                return;
            }

            // Only while the item is still the one the screen shows: one left over from before a
            // change of item cannot report the end of this one.
            var reading = _engine.Read();
            // A reading carries the number of the opening it came from. One from an earlier
            // opening, still queued when the next item opened, could otherwise mark the new item
            // Ended or Failed.
            if (reading.Generation != _generation)
            {
                return;
            }

            // A failure is logged once per item.
            if (reading.State == PlaybackState.Failed && !_reportedFailure)
            {
                _reportedFailure = true;
                PlaybackLog.Failed(_logger, item.AssetId);
            }

            Update(_status with { State = reading.State, Position = reading.Position, Duration = reading.Duration });
        }
        catch (Exception exception)
        {
            // The next tick starts over rather than this one taking the screen down.
            PlaybackLog.ControlFailed(_logger, exception);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first, so a words change raised while this is torn down finds the playback already
        // gone.
        _disposed = true;
        _songs.Changed -= OnWordsChanged;
        _scripture.Changed -= OnWordsChanged;
        // Stopped before the engine closes, so no tick reads a closed engine.
        _reader.Stop();
        _engine.Close();
    }

    // ——— the words make way ————————————————————————————————

    private void OnWordsChanged(object? sender, EventArgs e)
    {
        if (_disposed || Current is not { HasPicture: true })
        {
            return;
        }

        // Show clears songs and verses after it has set Current. If those clears raise Changed,
        // they arrive here with both empty, and this check keeps the new picture on. Only words
        // actually going live take it off.
        if (_songs.Current is null && _scripture.Current is null)
        {
            return;
        }

        PlaybackLog.MadeWay(_logger);
        Clear();
    }

    private void Update(PlaybackStatus status)
    {
        // A status equal to the current one raises no Moved. Readings four times a second on a
        // paused item stay quiet.
        if (status == _status)
        {
            return;
        }

        _status = status;
        Moved?.Invoke(this, EventArgs.Empty);
    }
}

internal static partial class PlaybackLog
{
    [LoggerMessage(EventId = 2750, Level = LogLevel.Information,
        Message = "Media {assetId} ({kind}) is live.")]
    public static partial void Shown(ILogger logger, long assetId, MediaKind kind);

    [LoggerMessage(EventId = 2751, Level = LogLevel.Information,
        Message = "The live media was taken off.")]
    public static partial void Cleared(ILogger logger);

    [LoggerMessage(EventId = 2752, Level = LogLevel.Warning,
        Message = "Media {assetId} could not be put live: {code}.")]
    public static partial void Refused(ILogger logger, long assetId, string code);

    [LoggerMessage(EventId = 2753, Level = LogLevel.Warning,
        Message = "Media {assetId} could not be played.")]
    public static partial void Failed(ILogger logger, long assetId);

    [LoggerMessage(EventId = 2754, Level = LogLevel.Error,
        Message = "The media preview could not be drawn.")]
    public static partial void PreviewFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2755, Level = LogLevel.Error,
        Message = "A media player control failed.")]
    public static partial void ControlFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2756, Level = LogLevel.Information,
        Message = "The media's sound is heard in the room: {heard}.")]
    public static partial void HeardInRoom(ILogger logger, bool heard);

    [LoggerMessage(EventId = 2757, Level = LogLevel.Information,
        Message = "A slide or a verse went live; the live media made way.")]
    public static partial void MadeWay(ILogger logger);
}
