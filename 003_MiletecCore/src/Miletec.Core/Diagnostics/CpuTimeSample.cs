namespace Miletec.Core.Diagnostics;

/// <summary>
/// One untimed reading of every logical processor's idle, kernel, and user time, summed into
/// one total.
/// </summary>
public readonly record struct CpuTimeSample(ulong IdleTicks, ulong KernelTicks, ulong UserTicks)
{
    /// <summary>No reading at all.</summary>
    public static readonly CpuTimeSample None = default;

    /// <summary>Whether this is no reading at all rather than a live one; true for <see cref="None"/>.</summary>
    public bool IsEmpty => this == None;
}
