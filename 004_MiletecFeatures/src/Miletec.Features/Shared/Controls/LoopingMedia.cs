using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Miletec.Features.Shared.Media;

namespace Miletec.Features.Shared.Controls;

/// <summary>
/// A video that plays seamlessly.
///
/// `IsLooping` is never set. Each pass is its own element, opened when the previous pass
/// ends, and the previous one is removed only once the new one has opened, so the picture
/// does not go dark between passes.
/// </summary>
public sealed class LoopingMedia : Decorator
{
    private readonly Grid _players = new();
    /// <summary>The player on screen, the one whose end starts the next pass.</summary>
    private MediaElement? _current;
    /// <summary>
    /// A pass ended while the control was unloaded or hidden, so the next pass was not
    /// opened. The loop restarts when the control comes back.
    /// </summary>
    private bool _stalled;
    /// <summary>When the current pass was opened.</summary>
    private long _passStarted;
    /// <summary>The wait before the next pass. It is cancelled if this goes away first.</summary>
    private DispatcherTimer? _pause;

    /// <summary>How many players this control has opened.</summary>
    internal int PlayersOpened { get; private set; }

    /// <summary>
    /// The player on screen. Both play at once during a handover, so this is not simply
    /// the last one opened.
    /// </summary>
    internal MediaElement? Current => _current;

    public LoopingMedia()
    {
        // Never takes the mouse, so clicks go through to whatever lies beneath the video.
        IsHitTestVisible = false;
        Child = _players;
        // Restart when the control comes back too, not only when the source changes.
        // Unloaded and hiding are checked again after dispatch, so a control that came
        // straight back is left alone.
        Loaded += (_, _) => OnLoaded();
        Unloaded += (_, _) => OnUnloaded();
        IsVisibleChanged += (_, _) => OnVisibleChanged();
    }

    /// <summary>
    /// The clip this plays. A URI that is not an allowed local file is coerced back to
    /// nothing, so the control stays empty.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(LoopingMedia),
            new FrameworkPropertyMetadata(null, OnSourceChanged, OnlyLocal));

    public Uri? Source
    {
        get => (Uri?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public static readonly DependencyProperty StretchProperty =
        DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(LoopingMedia),
            new FrameworkPropertyMetadata(Stretch.UniformToFill, OnStretchChanged));

    public Stretch Stretch
    {
        get => (Stretch)GetValue(StretchProperty);
        set => SetValue(StretchProperty, value);
    }

    private static void OnSourceChanged(DependencyObject element, DependencyPropertyChangedEventArgs e) =>
        ((LoopingMedia)element).Restart();

    private static Uri? OnlyLocal(DependencyObject element, object? value) =>
        value is Uri uri && LocalFile.IsAllowed(uri) ? uri : null;

    private static void OnStretchChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        foreach (var child in ((LoopingMedia)element)._players.Children)
        {
            if (child is MediaElement player)
                player.Stretch = ((LoopingMedia)element).Stretch;
        }
    }

    private void OnLoaded()
    {
        // Restarting here when a player is already running would open a new one on top of
        // it, so it goes ahead only when nothing is playing or the loop stalled.
        if (_current is not null && !_stalled) return;
        Restart();
    }

    private void OnUnloaded()
    {
        // Unloaded also fires when the control is only moved in the tree. The check runs after
        // layout settles, so a control that loaded again keeps its player.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
        {
            if (IsLoaded) return;
            Clear();
        });
    }

    private void OnVisibleChanged()
    {
        if (IsVisible)
        {
            if (_current is null || _stalled)
                Restart();
            return;
        }
        // A hide that came straight back is left alone.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
        {
            if (!IsVisible)
                Clear();
        });
    }

    private void Restart()
    {
        Clear();
        // With no source, or while unloaded or hidden, this leaves the control empty. Loaded or
        // becoming visible calls it again.
        if (Source is not null && IsLoaded && IsVisible)
            _current = Open();
    }

    /// <summary>
    /// The pass has ended. Open the next one, and remove the old one only once the new one
    /// has opened.
    /// </summary>
    internal void HandOver(MediaElement finished)
    {
        // Ends reported by a player that is no longer current, such as the old one during a
        // handover, are ignored.
        if (Source is null || finished != _current) return;
        // Opening another player while this control is out of the tree would resume the
        // loop on a screen nobody is watching. The loop restarts when the control comes back.
        if (!IsLoaded || !IsVisible)
        {
            _stalled = true;
            return;
        }
        var ran = Stopwatch.GetElapsedTime(_passStarted);
        // For example, a clip that ended after 0.3 s waits 0.7 s, so a very short clip cannot open
        // players in a tight loop.
        var wait = WaitBefore(ran);
        if (wait > TimeSpan.Zero)
        {
            Pause(finished, wait);
            return;
        }

        var next = Open();
        // The new player becomes current at once, so its own end drives the next pass. Failed
        // hands the role back to the finished player.
        _current = next;
        // The old player is left alone until the new one has opened. If the new one fails,
        // the old one stays the current player.
        void Next(object? sender, RoutedEventArgs e)
        {
            next.MediaOpened -= Next;
            next.MediaFailed -= Failed;
            Remove(finished);
        }
        void Failed(object? sender, ExceptionRoutedEventArgs e)
        {
            next.MediaOpened -= Next;
            next.MediaFailed -= Failed;
            _current = finished;
            Remove(next);
        }
        next.MediaOpened += Next;
        next.MediaFailed += Failed;
    }

    /// <summary>
    /// A pass has to be at least this long, however quickly the file ran it.
    /// </summary>
    internal static readonly TimeSpan MinimumPass = TimeSpan.FromSeconds(1);

    /// <summary>
    /// How long a pass that took <paramref name="ran"/> has to be held before the next one
    /// opens, so that it lasts at least MinimumPass. A negative time needs no wait.
    /// </summary>
    internal static TimeSpan WaitBefore(TimeSpan ran) =>
        ran >= TimeSpan.Zero && ran < MinimumPass ? MinimumPass - ran : TimeSpan.Zero;

    /// <summary>
    /// Holds the next pass back. A wait already in flight is left alone rather than
    /// stacking a second one behind it.
    /// </summary>
    private void Pause(MediaElement finished, TimeSpan wait)
    {
        if (_pause is not null) return;
        var pause = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = wait };
        pause.Tick += (_, _) =>
        {
            pause.Stop();
            // The wait belongs to the timer that made it. A cancelled timer does nothing.
            if (_pause != pause) return;
            _pause = null;
            // The pass has now lasted at least MinimumPass, so this call opens the next player
            // instead of waiting again.
            HandOver(finished);
        };
        _pause = pause;
        pause.Start();
    }

    private MediaElement Open()
    {
        PlayersOpened++;
        // Stamped before the clip is on screen, so the pass is timed from its open.
        _passStarted = Stopwatch.GetTimestamp();
        var player = new MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual,
            IsMuted = true,
            Volume = 0,
            Stretch = Stretch,
            IsHitTestVisible = false,
            // IsLooping is left off deliberately. See the class comment.
            Source = Source
        };
        player.MediaOpened += (_, _) => player.Play();
        player.MediaEnded += (_, _) => HandOver(player);
        // A failed player is closed but stays in the grid until a handover removes it or Clear
        // runs.
        player.MediaFailed += (_, _) =>
        {
            player.Close();
        };
        _players.Children.Add(player);
        player.Play();
        return player;
    }

    private void Remove(MediaElement player)
    {
        _players.Children.Remove(player);
        player.Close();
    }

    private void Clear()
    {
        // Stopping the pending wait first keeps its tick from handing over to a player that is
        // about to be closed.
        _pause?.Stop();
        _pause = null;
        foreach (var element in _players.Children)
        {
            if (element is MediaElement player)
                player.Close();
        }
        _players.Children.Clear();
        _current = null;
        // A cleared control has nothing to resume, so the stalled mark goes with the players.
        _stalled = false;
    }
}
