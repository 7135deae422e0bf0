using System.Globalization;
using System.Runtime.InteropServices;
using Miletec.Core.Diagnostics;

namespace Miletec.Infrastructure.Diagnostics;

/// <summary>
/// Samples the machine once a second for the status bar: CPU from the system's idle, kernel and user
/// times (<c>GetSystemTimes</c>), memory from <c>GlobalMemoryStatusEx</c>, and the GPU only where a
/// card reports its busy percentage.
/// </summary>
public sealed class SystemMetricsMonitor : ISystemMetricsMonitor, IDisposable
{
    /// <summary>How often the figures are read.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

    private readonly Func<CpuTimeSample> readCpu;
    private readonly Func<MemoryReading?> readMemory;
    private readonly Func<double?> readGpu;
    private readonly Lock gate = new();
    private Timer? timer;
    private CpuTimeSample previous = CpuTimeSample.None;

    public SystemMetricsMonitor()
        : this(ReadCpu, ReadMemory, ReadGpu)
    {
    }

    /// <summary>A monitor over given readings, for tests.</summary>
    internal SystemMetricsMonitor(Func<CpuTimeSample> readCpu, Func<MemoryReading?> readMemory, Func<double?> readGpu)
    {
        this.readCpu = readCpu ?? throw new ArgumentNullException(nameof(readCpu));
        this.readMemory = readMemory ?? throw new ArgumentNullException(nameof(readMemory));
        this.readGpu = readGpu ?? throw new ArgumentNullException(nameof(readGpu));
    }

    /// <summary>Raised after each reading, on a worker thread.</summary>
    public event EventHandler<SystemMetrics>? Updated;

    /// <summary>The latest figures; <see cref="SystemMetrics.Unknown"/> until the first reading.</summary>
    public SystemMetrics Current { get; private set; } = SystemMetrics.Unknown;

    public void Start()
    {
        lock (gate)
        {
            if (timer is not null)
            {
                return;
            }

            // The first reading is the start of the first interval the CPU figure covers.
            previous = readCpu();
            timer = new Timer(_ => Sample(), null, Interval, Interval);
        }
    }

    public void Stop()
    {
        lock (gate)
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public void Dispose() => Stop();

    /// <summary>Reads the machine once and reports the figures.</summary>
    internal void Sample()
    {
        SystemMetrics metrics;
        lock (gate)
        {
            var current = readCpu();
            var cpu = previous.IsEmpty || current.IsEmpty ? 0 : CpuUsageCalculator.Between(previous, current);
            previous = current;
            metrics = Figures(cpu, readGpu(), readMemory());
            Current = metrics;
        }

        Updated?.Invoke(this, metrics);
    }

    /// <summary>The figures from one reading; memory figures only when the total is known.</summary>
    private static SystemMetrics Figures(double cpu, double? gpu, MemoryReading? memory) =>
        memory is { Total: > 0 } known
            ? new SystemMetrics(cpu, gpu, Math.Min(known.Load, 100u), known.Total - Math.Min(known.Available, known.Total), known.Total)
            : new SystemMetrics(cpu, gpu, 0, 0, 0);

    /// <summary>Physical memory as Windows reports it: the memory load in percent, the total and what is free.</summary>
    internal readonly record struct MemoryReading(uint Load, ulong Total, ulong Available);

    // ---------------------------------------------------------------- READINGS

    private static CpuTimeSample ReadCpu()
    {
        try
        {
            return GetSystemTimes(out var idle, out var kernel, out var user)
                ? new CpuTimeSample(idle, kernel, user)
                : CpuTimeSample.None;
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return CpuTimeSample.None;
        }
    }

    private static MemoryReading? ReadMemory()
    {
        try
        {
            var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf<MemoryStatusEx>() };
            return GlobalMemoryStatusEx(ref status)
                ? new MemoryReading(status.MemoryLoad, status.TotalPhys, status.AvailPhys)
                : null;
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }

    // Render-capable cards whose driver reports it; none otherwise.
    private static double? ReadGpu()
    {
        try
        {
            foreach (var card in Directory.EnumerateDirectories("/sys/class/drm", "card*"))
            {
                var busy = Path.Combine(card, "device", "gpu_busy_percent");
                if (File.Exists(busy)
                    && double.TryParse(File.ReadAllText(busy).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var percent))
                {
                    return percent;
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }

        return null;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatusEx
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetSystemTimes(out ulong idle, out ulong kernel, out ulong user);

    [DllImport("kernel32", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);
}
