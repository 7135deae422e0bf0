namespace Miletec.Infrastructure;

internal static partial class ConnectionRacer
{
    /// <summary>Disposes what a losing attempt still connects once it finishes, and observes its
    /// failure so that it is not reported as unobserved.</summary>
    private static void DisposeWhenComplete<T>(Task<T> attempt)
        where T : IDisposable
        => _ = attempt.ContinueWith(
            static finished =>
            {
                if (finished.Status == TaskStatus.RanToCompletion)
                {
                    // A losing attempt that connected anyway is closed here.
                    finished.Result.Dispose();
                }
                else
                {
                    // Reading Exception marks the failure observed, so TaskScheduler does not
                    // raise UnobservedTaskException.
                    _ = finished.Exception;
                }
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
}
