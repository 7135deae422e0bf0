using System.Diagnostics;

using System.Windows.Threading;

using Microsoft.Extensions.Logging;

using Miletec.Core.Diagnostics;

using Miletec.Core.Live;



namespace Miletec.Features.Shared.Live;



/// <summary>

/// Runs the countdown by its own stopwatch and announces each change once.

/// </summary>

/// <remarks>

/// <b>State.</b> Every control and the screen itself reads one <see cref="State"/>; none keeps

/// its own clock, so the two windows can never show different times.

///

/// <b>The clock.</b> Elapsed time is read from a <see cref="Stopwatch"/>, not from the date, so

/// changing the computer's clock while a countdown runs cannot move it. The ticker is stopped

/// while there is nothing to update, so an idle service leaves the dispatcher free.

///

/// <b>Announcing.</b> Listeners hear about a change only when the label shown or the running

/// state has moved.

///

/// <b>Faults.</b> A listener that faults is logged, but not once per second: repeats of the same

/// failure are tallied and reported as suppressed the next time a new fault is logged.

/// A fault while ticking stops the clock instead of letting it throw on every tick after that.

/// </remarks>

public sealed class CountdownTimer : ICountdownTimer, IDisposable

{

    // A quarter of a second is fast enough that nothing visibly lags a change.

    private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(250);



    private readonly ILogger<CountdownTimer> _logger;

    private readonly DispatcherTimer _ticker;

    private readonly Stopwatch _watch = new Stopwatch();

    private readonly FailureTally _listenerFailures = new FailureTally();



    private Countdown _state = Countdown.Cleared;

    /// <summary>
    /// The stopwatch reading at the last tick. Each tick elapses only the difference, so a late
    /// tick still counts the full time: ticks read at 0.25 s and 0.61 s elapse 0.25 s and then 0.36
    /// s.
    /// </summary>
    private TimeSpan _measured;

    /// <summary>
    /// Starts null, so the first applied state announces unless its label is also null.
    /// </summary>
    private string _shown;

    private bool _disposed;



    public CountdownTimer(ILogger<CountdownTimer> logger)

    {

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // The timer belongs to the dispatcher of the thread that builds this service, and its
        // ticks run there.
        _ticker = new DispatcherTimer(DispatcherPriority.Normal) { Interval = Tick };

        _ticker.Tick += OnTick;

    }



    public event EventHandler Changed;



    public Countdown State => _state;



    public void Adjust(TimeSpan by) => Apply(_state.Adjust(by));



    public void Toggle() => Apply(_state.Toggle());



    public void Reset() => Apply(Countdown.Cleared);



    public void Dispose()

    {

        if (_disposed)

        {

            return;

        }



        _disposed = true;

        _ticker.Stop();

        _ticker.Tick -= OnTick;

        _watch.Stop();

    }



    private void OnTick(object sender, EventArgs e)

    {

        try

        {

            var now = _watch.Elapsed;

            // This must be read before _measured is overwritten.
            var elapsed = now - _measured;

            _measured = now;

            Apply(_state.Elapse(elapsed));

        }

        catch (Exception exception)

        {

            // The clock is stopped and the state paused before logging, so a fault that repeats
            // cannot fire again on the next tick. Listeners still hear the pause.
            _ticker.Stop();

            _watch.Stop();

            _state = _state.Pause();

            SharedLog.CountdownFailed(_logger, exception);

            Announce();

        }

    }



    private void Announce()

    {

        // The delegate is copied so an unsubscribe during the loop cannot change the list. Each
        // listener is called on its own, so one that throws does not silence the rest.
        var listeners = Changed;

        if (listeners is null)

        {

            return;

        }



        foreach (EventHandler listener in listeners.GetInvocationList())

        {

            try

            {

                listener(this, EventArgs.Empty);

            }

            catch (Exception exception)

            {

                Report(exception);

            }

        }

    }



    private void Report(Exception exception)

    {

        // Failures are keyed by exception kind and timed in monotonic milliseconds. Full logs the
        // whole exception, Repeating logs only the type name, and any other verdict logs nothing.
        var verdict = _listenerFailures.Record(FailureTally.KeyOf(exception), Environment.TickCount64, out var suppressed);

        switch (verdict)

        {

            case FailureTally.Entry.Full:

                if (suppressed > 0)

                {

                    SharedLog.CountdownListenerRepeated(_logger, suppressed);

                }

                SharedLog.CountdownListenerFailed(_logger, exception);

                break;

            case FailureTally.Entry.Repeating:

                SharedLog.CountdownListenerRepeating(_logger, exception.GetBaseException().GetType().Name);

                break;

        }

    }



    private void Apply(Countdown next)

    {

        // Once disposed, every change is ignored and the state stays as it was.
        if (_disposed)

        {

            return;

        }



        // This must be read before _state is replaced, because it decides the start and stop
        // below.
        var wasRunning = _state.IsRunning;

        _state = next;



        // The watch restarts only on a move from stopped to running. A state that stays running
        // keeps its watch, and _measured goes back to zero with it.
        if (next.IsRunning && !wasRunning)

        {

            _measured = TimeSpan.Zero;

            _watch.Restart();

            _ticker.Start();

        }

        else if (!next.IsRunning && _ticker.IsEnabled)

        {

            _ticker.Stop();

            _watch.Stop();

        }



        var shown = next.Label;

        // Changes in remaining time that leave the label and running state alone are applied
        // silently.
        if (wasRunning == next.IsRunning && string.Equals(shown, _shown, StringComparison.Ordinal))

        {

            return;

        }



        _shown = shown;

        SharedLog.CountdownChanged(_logger, next.Status, (long)next.Remaining.TotalSeconds);

        Announce();

    }

}
