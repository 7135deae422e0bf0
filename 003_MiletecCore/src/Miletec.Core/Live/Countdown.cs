using System.Collections.Generic;
using System.Globalization;

namespace Miletec.Core.Live;

public readonly record struct Countdown
{
    /// <summary>Upper bound for a manual adjustment, so the operator can neither
    /// underflow zero nor set a countdown that outruns their attention.</summary>
    public static readonly System.TimeSpan Maximum = System.TimeSpan.FromHours(24);

    private static readonly System.Collections.Generic.IReadOnlyList<int> steps = [5, 10, 15];

    public Countdown(System.TimeSpan remaining, CountdownStatus status)
    {
        System.TimeSpan clamped = remaining < System.TimeSpan.Zero ? System.TimeSpan.Zero : remaining > Maximum ? Maximum : remaining;

        if (clamped == System.TimeSpan.Zero)
        {
            this.status = status is CountdownStatus.Running or CountdownStatus.Finished ? CountdownStatus.Finished : CountdownStatus.Cleared;
        }
        else
        {
            this.status = status == CountdownStatus.Cleared || status == CountdownStatus.Finished
                ? CountdownStatus.Ready
                : status;
        }

        this.remaining = this.Status == CountdownStatus.Cleared ? System.TimeSpan.Zero : clamped;
    }

    private readonly System.TimeSpan remaining;
    private readonly CountdownStatus status;

    /// <summary>No countdown at all, so no element exists to write.</summary>
    public static Countdown Cleared => default;

    /// <summary>The preset amounts the operator offers as quick adjustments.</summary>
    public static System.Collections.Generic.IReadOnlyList<int> StepMinutes => steps;

    /// <summary>Time left. Zero is a reached target, not an unset one.</summary>
    public System.TimeSpan Remaining => remaining;

    public CountdownStatus Status => status;

    public bool IsRunning => Status == CountdownStatus.Running;
    public bool CanStart => Status == CountdownStatus.Ready;

    /// <summary>Rendered value for the output. Null means the countdown is cleared, so the
    /// element is deleted rather than left showing stale time.</summary>
    public string? Label => Status == CountdownStatus.Cleared ? null : Format(Remaining);

    /// <summary>Grows or shrinks what is left. Never ticks or starts anything, so it can
    /// be applied anywhere a clock reading has just been taken.</summary>
    public Countdown Adjust(System.TimeSpan by)
    {
        return new Countdown(Remaining + by, Status);
    }

    /// <summary>Counts a running countdown down and returns what is left.</summary>
    public Countdown Elapse(System.TimeSpan by)
    {
        if (Status != CountdownStatus.Running || by <= System.TimeSpan.Zero)
        {
            return this;
        }

        return new Countdown(Remaining - by, CountdownStatus.Running);
    }

    public Countdown Start()
    {
        if (Status != CountdownStatus.Ready)
        {
            return this;
        }

        return new Countdown(Remaining, CountdownStatus.Running);
    }

    public Countdown Pause()
    {
        if (Status != CountdownStatus.Running)
        {
            return this;
        }

        return new Countdown(Remaining, CountdownStatus.Ready);
    }

    public Countdown Toggle()
    {
        return IsRunning ? Pause() : Start();
    }

    /// <summary>HH:MM:SS when measured in hours, MM:SS otherwise. Rounds up to whole
    /// seconds, so a fraction of a second left still reads as one second.</summary>
    public static string Format(System.TimeSpan remaining)
    {
        long total = remaining <= System.TimeSpan.Zero ? 0 : (long)System.Math.Ceiling(remaining.TotalSeconds);
        long hours = total / 3600;
        long minutes = (total % 3600) / 60;
        long seconds = total % 60;

        return hours > 0
            ? System.String.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds)
            : System.String.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}", minutes, seconds);
    }
}
