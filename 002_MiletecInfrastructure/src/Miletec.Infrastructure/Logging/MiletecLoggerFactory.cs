using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

namespace Miletec.Infrastructure.Logging;

/// <summary>
/// Builds the process's logger factory: Serilog, writing one file a day into the logs folder.
/// </summary>
public static class MiletecLoggerFactory
{
    /// <summary>How many daily files are kept before the oldest is deleted.</summary>
    private const int KeptFiles = 14;

    /// <summary>A day's file rolls over to a new one past this size.</summary>
    private const long MaxFileBytes = 16L * 1024 * 1024;

    /// <summary>
    /// Creates the factory every <see cref="ILogger{TCategoryName}"/> of the process comes from.
    /// </summary>
    /// <remarks>
    /// Disposing the factory flushes and closes the file.
    /// </remarks>
    public static ILoggerFactory Create(IAppPaths paths, LogEventLevel level)
    {
        ArgumentNullException.ThrowIfNull(paths);

        var logger = new LoggerConfiguration()
            .MinimumLevel.Is(level)
            .WriteTo.File(
                Path.Combine(paths.LogsDirectory, "miletec-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: KeptFiles,
                fileSizeLimitBytes: MaxFileBytes,
                rollOnFileSizeLimit: true,
                shared: true)
            .CreateLogger();

        return new SerilogLoggerFactory(logger, dispose: true);
    }
}
