using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core;
using Miletec.Core.Diagnostics;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shell;

/// <summary>
/// The usage read-out: CPU, GPU and memory pinned to the bottom of the window.
/// The figures come from the monitor; this view-model marshals each update onto
/// the UI thread and turns each figure into the words the bar shows and the level
/// it is coloured by.
/// </summary>
public sealed partial class SystemStatusViewModel : ObservableObject, IDisposable
{
    private readonly ISystemMetricsMonitor _monitor;
    private readonly SynchronizationContext? _uiContext;
    private bool _disposed;

    [ObservableProperty]
    private string _cpuText = "--";

    [ObservableProperty]
    private string _gpuText = "--";

    [ObservableProperty]
    private string _ramText = "--";

    [ObservableProperty]
    private string _memoryDetail = "--";

    [ObservableProperty]
    private double _cpuLevel;

    [ObservableProperty]
    private double _gpuLevel;

    [ObservableProperty]
    private double _ramLevel;

    [ObservableProperty]
    private MetricLoad _cpuLoad;

    [ObservableProperty]
    private MetricLoad _gpuLoad;

    [ObservableProperty]
    private MetricLoad _ramLoad;

    /// <summary>The app version as the bar shows it.</summary>
    public string VersionLabel { get; } = $"v{AppInfo.Version}";

    public SystemStatusViewModel(ISystemMetricsMonitor monitor)
    {
        _monitor = monitor ?? throw new ArgumentNullException(nameof(monitor));

        // Captured on the UI thread, so the read-outs can be updated from anywhere.
        _uiContext = SynchronizationContext.Current;

        _monitor.Updated += OnMetricsUpdated;
        Apply(_monitor.Current);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _monitor.Updated -= OnMetricsUpdated;
    }

    private void OnMetricsUpdated(object? sender, SystemMetrics metrics)
    {
        if (_disposed)
        {
            return;
        }

        if (_uiContext is null)
        {
            Apply(metrics);
            return;
        }

        _uiContext.Post(static state =>
        {
            var (self, snapshot) = ((SystemStatusViewModel, SystemMetrics))state!;

            // The window may have closed between the two.
            if (!self._disposed)
            {
                self.Apply(snapshot);
            }
        }, (this, metrics));
    }

    private void Apply(SystemMetrics metrics)
    {
        var ram = metrics.HasMemoryReading ? metrics.RamPercent : (double?)null;

        CpuText = MetricFormat.Percent(metrics.CpuPercent);
        GpuText = MetricFormat.Percent(metrics.GpuPercent);
        RamText = MetricFormat.Percent(ram);
        MemoryDetail = metrics.RamTotalBytes == 0
            ? "--"
            : Text.Format("Shell_MemoryDetail", MetricFormat.Gigabytes(metrics.RamUsedBytes),
                MetricFormat.Gigabytes(metrics.RamTotalBytes));

        CpuLevel = MetricFormat.Level(metrics.CpuPercent);
        GpuLevel = MetricFormat.Level(metrics.GpuPercent);
        RamLevel = MetricFormat.Level(ram);

        // The load band each read-out is coloured by.
        CpuLoad = MetricFormat.Load(metrics.CpuPercent);
        GpuLoad = MetricFormat.Load(metrics.GpuPercent);
        RamLoad = MetricFormat.Load(ram);
    }
}
