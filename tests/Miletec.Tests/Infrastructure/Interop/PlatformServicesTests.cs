/*
 * Tests two platform services with their inputs injected. SystemMetricsMonitor is fed queued CPU
 * time samples and a memory reading through delegates and is sampled by hand. SingleInstanceGuard
 * is a named claim with a wake signal, exercised by three threads that play three copies of the
 * program.
 */
using Miletec.Core.Diagnostics;
using Miletec.Infrastructure.Diagnostics;
using Miletec.Infrastructure.Interop;

namespace Miletec.Tests.Infrastructure.Interop;

public sealed class PlatformServicesTests
{
    [Fact]
    public void The_status_bar_figures_come_from_two_cpu_samples_and_the_memory_reading()
    {
        const ulong Gb = 1024UL * 1024 * 1024;
        // Between the first two samples the fields grow by 60, 100 and 100. The last two together
        // are the 200 elapsed ticks, and the first is the 60 idle ones. The queue holds exactly
        // three samples, so a fourth read would throw; None is the one the second Sample reads.
        var samples = new Queue<CpuTimeSample>([new(100, 300, 100), new(160, 400, 200), CpuTimeSample.None]);
        // 16 GB total with 4 GB left makes the 12 GB in use reported below.
        SystemMetricsMonitor.MemoryReading? memory = new(75, 16 * Gb, 4 * Gb);
        var monitor = new SystemMetricsMonitor(samples.Dequeue, () => memory, () => null);
        var reported = new List<SystemMetrics>();
        monitor.Updated += (_, metrics) => reported.Add(metrics);

        // Start and Stop report nothing; the single Updated comes from the Sample call.
        monitor.Start();
        monitor.Stop();
        monitor.Sample();

        // 200 ticks passed, 60 of them idle: 70% busy.
        Assert.Equal(new SystemMetrics(70, null, 75, 12 * Gb, 16 * Gb), monitor.Current);
        Assert.Equal(monitor.Current, Assert.Single(reported));

        // A reading that fails gives no figure rather than a wrong one.
        memory = null;
        monitor.Sample();
        // The None sample also gives 0% CPU, and the missing reading zeroes every memory figure.
        Assert.Equal(new SystemMetrics(0, null, 0, 0, 0), monitor.Current);
        Assert.False(monitor.Current.HasMemoryReading);
    }

    [Fact]
    public void A_second_copy_wakes_the_first_and_a_restart_waits_for_the_outgoing_copy()
    {
        var name = $"Miletec.Test.{Guid.NewGuid():N}";
        using var woken = new ManualResetEventSlim();
        using var released = new ManualResetEventSlim();
        using var claimed = new ManualResetEventSlim();

        // The mutex belongs to a thread, so each copy runs on its own.
        bool firstClaimed = false, secondClaimed = true, stranger = true, restartClaimed = false;
        var first = new Thread(() =>
        {
            using var guard = new SingleInstanceGuard(name);
            firstClaimed = guard.TryClaim(TimeSpan.Zero);
            guard.WakeRequested += (_, _) => woken.Set();
            claimed.Set();
            // Waiting here keeps the first thread, and so the claim, alive while the other copies
            // run.
            released.Wait(TimeSpan.FromSeconds(10));
        });
        first.Start();
        Assert.True(claimed.Wait(TimeSpan.FromSeconds(5)));
        Assert.True(firstClaimed);

        var second = new Thread(() =>
        {
            using var guard = new SingleInstanceGuard(name);
            secondClaimed = guard.TryClaim(TimeSpan.Zero);
            stranger = guard.HeldByStranger;
            guard.WakeExisting();
        });
        second.Start();
        second.Join();
        Assert.False(secondClaimed);
        Assert.False(stranger);
        // WakeExisting on the second copy raises WakeRequested on the first.
        Assert.True(woken.Wait(TimeSpan.FromSeconds(5)));

        var restart = new Thread(() =>
        {
            using var guard = new SingleInstanceGuard(name);
            // TryClaim waits up to 10 s; the 100 ms sleep below lets it start waiting before the
            // first copy lets go.
            restartClaimed = guard.TryClaim(TimeSpan.FromSeconds(10));
        });
        restart.Start();
        Thread.Sleep(100);
        released.Set();
        restart.Join();
        first.Join();
        Assert.True(restartClaimed);
    }
}
