namespace Miletec.Core.Accounts;

/// <summary>
/// How many times, and how far apart, the service is tried before a failure
/// is reported (3.331).
/// </summary>
public static class ContactAttempts
{
    public const int Max = 3;

    public static readonly TimeSpan Budget = TimeSpan.FromSeconds(40);

    public static TimeSpan PauseBefore(int attempt) => attempt switch
    {
        > 1 => TimeSpan.FromMilliseconds(300d * Math.Pow(3, attempt - 2)),
        _ => TimeSpan.Zero,
    };

    /// <summary>
    /// Whether a failure that has just happened after <paramref name="attemptsMade"/>
    /// earns another try — the comparison the fetch holds the answer by, and the
    /// one the tests step the edges of (3.331).
    /// </summary>
    public static bool ShouldTryAgain(int attemptsMade) => attemptsMade > 0 && attemptsMade < Max;
}
