namespace Miletec.Core.Diagnostics;

/// <summary>
/// A point-in-time reading of how busy the machine is, surfaced by the
/// streaming controls panel so the operator can see the box straining
/// when text rendering falls behind.
/// </summary>
/// <param name="CpuPercent">
/// Overall CPU utilisation, 0–100, across every core.
/// </param>
/// <param name="GpuPercent">
/// GPU utilisation, 0–100, or <c>null</c> when it can't be read.
/// Read from <c>gpu_busy_percent</c> on render-capable cards; compute-only
/// accelerators (NVIDIA Tesla/Data Center, e.g. the P100) refuse graphics
/// queries at the kernel level, so the dashboard shows "n/a" instead.
/// </param>
/// <param name="RamPercent">
/// Physical memory pressure, 0–100. Derived from the reclaimable figure
/// (MemAvailable) on Linux so page cache doesn't make the box look
/// permanently full; on Windows it's the OS-reported memory load.
/// </param>
/// <param name="RamUsedBytes">
/// Bytes of physical memory in actual use, excluding reclaimable cache.
/// </param>
/// <param name="RamTotalBytes">
/// Total physical memory. Zero means the query failed and there's no
/// honest basis for a utilisation figure — <see cref="RamPercent"/> is
/// then a placeholder, not a real reading.
/// </param>
public readonly record struct SystemMetrics(
    double CpuPercent,
    double? GpuPercent,
    double RamPercent,
    ulong RamUsedBytes,
    ulong RamTotalBytes)
{
    /// <summary>
    /// No readings available yet — the panel starts here and fills in
    /// once the first sample lands.
    /// </summary>
    public static readonly SystemMetrics Unknown = new(0, null, 0, 0, 0);

    /// <summary>
    /// True when the platform actually reported a memory total. False
    /// means <see cref="RamPercent"/> is not a real reading and the
    /// dashboard should show "n/a" rather than a guessed number:
    /// never speak with certainty when you only have a guess.
    /// </summary>
    public bool HasMemoryReading => RamTotalBytes != 0;
}
