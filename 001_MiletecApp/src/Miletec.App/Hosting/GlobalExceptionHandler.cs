using Microsoft.Extensions.Logging;
using Miletec.Core.Diagnostics;
using Miletec.Features.Shared.Localization;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Miletec.App.Hosting;

/// <summary>
/// Containment: unhandled exceptions from the UI thread, from background threads and from
/// unobserved tasks become logged failures; the user is told only when the UI is involved.
/// </summary>
internal sealed class GlobalExceptionHandler
{
    private readonly ILogger<GlobalExceptionHandler> _logger;

    private static string UserFacingMessage
        => Text.Get("App_UnexpectedProblem");

    private readonly FailureNoticeGate _notices = new();
    private readonly FailureTally _tally = new();

    private GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
    {
        _logger = logger;
    }

    public static void Attach(Application application, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(application);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        var handler = new GlobalExceptionHandler(loggerFactory.CreateLogger<GlobalExceptionHandler>());

        application.DispatcherUnhandledException += handler.OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += handler.OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException += handler.OnUnobservedTaskException;
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Write(e.Exception, AppLog.UiThreadFailure);

        e.Handled = true;

        if (!_notices.TryOpen(Environment.TickCount64))
        {
            return;
        }

        try
        {
            MessageBox.Show(UserFacingMessage, "Miletec", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _notices.Close(Environment.TickCount64);
        }
    }

    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // The process is already dying: say so, then let it. Swallowing what we cannot heal only converts an exit into a hang.
        AppLog.BackgroundThreadFailure(_logger, e.ExceptionObject as Exception, e.IsTerminating);
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Write(e.Exception, AppLog.UnobservedTaskFailure);
        e.SetObserved();
    }

    /// <summary>
    /// The twenty-thousandth copy of the same stack says nothing the first did not, and it is what
    /// buries the next failure that matters.
    /// </summary>
    private void Write(Exception exception, Action<ILogger, Exception> full)
    {
        switch (_tally.Record(FailureTally.KeyOf(exception), Environment.TickCount64, out var suppressed))
        {
            case FailureTally.Entry.Full:
                if (suppressed > 0)
                {
                    AppLog.FailureRepeated(_logger, suppressed);
                }

                full(_logger, exception);
                break;

            case FailureTally.Entry.Repeating:
                AppLog.FailureRepeating(_logger, exception.GetBaseException().GetType().Name);
                break;
        }
    }
}
