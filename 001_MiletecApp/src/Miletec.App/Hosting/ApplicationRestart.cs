using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Features.Shell;

namespace Miletec.App.Hosting;

/// <summary>
/// Restarts by starting a second copy of the executable and then shutting down
/// properly. The new copy is started with <see cref="WaitArgument"/>, so it waits
/// for the outgoing copy to release the single-instance claim.
/// </summary>
internal sealed class ApplicationRestart : IApplicationRestart
{
    /// <summary>
    /// Tells a starting copy that it was launched by a restart and should wait
    /// up to <see cref="Patience"/> for the outgoing copy.
    /// </summary>
    public const string WaitArgument = "--after-restart";

    public static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

    private readonly ILogger<ApplicationRestart> _logger;

    public ApplicationRestart(ILogger<ApplicationRestart> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool Restart()
    {
        string? path = Environment.ProcessPath;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        try
        {
            using Process? child = Process.Start(new ProcessStartInfo(path)
            {
                UseShellExecute = false,
                // ArgumentList, not Arguments: the elements are quoted for us,
                // so a path full of spaces cannot become two arguments.
                ArgumentList = { WaitArgument }
            });

            if (child is null)
            {
                return false;
            }
        }
        catch (Exception exception) when (
            exception is Win32Exception or InvalidOperationException or IOException)
        {
            AppLog.RestartFailed(_logger, exception);
            return false;
        }

        AppLog.Restarting(_logger);

        Application? app = Application.Current;
        if (app is not null)
        {
            // No "are you sure?" in front of a restart the operator has already
            // asked for.
            (app.MainWindow as ShellWindow)?.CloseWithoutAsking();
            app.Shutdown();
        }

        return true;
    }
}
