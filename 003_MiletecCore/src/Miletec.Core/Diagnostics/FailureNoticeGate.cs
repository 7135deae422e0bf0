namespace Miletec.Core.Diagnostics;

/// <summary>
/// Decides whether a report the user asked for may surface a notice now, giving one report a
/// minute so a failure that recurs while someone works cannot bury what they are reading, and
/// turning one away while the last one is still on screen.
/// </summary>
/// <remarks>
/// Keeping the state out of the place a notice is built keeps the decision testable without
/// building the notice itself.
/// </remarks>
public sealed class FailureNoticeGate
{
    /// <summary>The gap that must pass before another report may surface a notice.</summary>
    public static readonly TimeSpan QuietPeriod = TimeSpan.FromMinutes(1);

    private bool showing;

    private long? lastBuiltAt;

    /// <summary>Whether another notice may be built now, because one may be built at most once each quiet period.</summary>
    /// <remarks>A yes counts the notice as showing until <see cref="Close"/> says it has gone.</remarks>
    /// <param name="nowMilliseconds">A monotonic reading of now in milliseconds.</param>
    public bool TryOpen(long nowMilliseconds)
    {
        // A notice still on screen turns every request away, however long it has been up.
        if (showing)
        {
            return false;
        }

        // The quiet period runs from Close, not from opening, and before the first Close any
        // request passes. A reading earlier than the last Close is refused.
        if (lastBuiltAt is { } builtAt && nowMilliseconds - builtAt < (long)QuietPeriod.TotalMilliseconds)
        {
            return false;
        }

        // From here every TryOpen refuses until Close is called, so the caller must close on every
        // path.
        showing = true;

        return true;
    }

    /// <summary>Notes that the notice has gone at <paramref name="nowMilliseconds"/>, starting a fresh quiet period.</summary>
    public void Close(long nowMilliseconds)
    {
        showing = false;
        // This stamps the time even when nothing was opened, which also starts a quiet period.
        lastBuiltAt = nowMilliseconds;
    }
}
