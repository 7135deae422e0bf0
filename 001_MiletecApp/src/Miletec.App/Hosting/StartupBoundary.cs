using System;
using System.Threading.Tasks;

namespace Miletec.App.Hosting;

/// <summary>
/// The startup guard: a failed start is reported together with whether the shell window is
/// already up.
/// </summary>
internal static class StartupBoundary
{
    /// <summary>Runs the start once; a failure is handed on with whether the shell is up.</summary>
    public static async Task<bool> RunAsync(Func<Task> start, Func<bool> shellIsUp, Action<Exception, bool> failed)
    {
        ArgumentNullException.ThrowIfNull(start);
        ArgumentNullException.ThrowIfNull(shellIsUp);
        ArgumentNullException.ThrowIfNull(failed);

        try
        {
            await start().ConfigureAwait(true);
            return true;
        }
        catch (Exception exception)
        {
            failed(exception, shellIsUp());
            return false;
        }
    }
}
