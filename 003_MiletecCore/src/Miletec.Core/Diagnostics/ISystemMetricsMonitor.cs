namespace Miletec.Core.Diagnostics;

/// <summary>Reads the machine's load for the status bar.</summary>
public interface ISystemMetricsMonitor
{
    /// <summary>The last reading.</summary>
    SystemMetrics Current { get; }

    /// <summary>Raised with each new reading.</summary>
    event EventHandler<SystemMetrics>? Updated;

    void Start();

    void Stop();
}
