/*
 * Starts a local Python script that mimics Supabase for one test class's lifetime, and hands the
 * tests the address it listens on. The constructor walks up from the test output folder until it
 * finds stubs/supabase, then runs the script with one account, two devices on that account, a
 * church name and a release. It then blocks on the script's first line of output to learn the URL.
 * Dispose kills the process and waits for it to exit.
 */
using System.Diagnostics;

namespace Miletec.Tests.Accounts;

/// <summary>Starts stubs/supabase on a free loopback port for the tests of one class.</summary>
public sealed class SupabaseStandIn : IDisposable
{
    public const string AnonKey = "test-anon-key";
    public const string Email = "pastor@grace.org";
    public const string Password = "psalm 23 rocks";
    public const string DownloadUrl = "https://github.com/miletec/miletec/releases/download/2.0.0/Miletec.msi";

    private readonly Process _process;

    public SupabaseStandIn()
    {
        var root = AppContext.BaseDirectory;
        // Walks up one parent at a time from the build output, so the tests find the script from
        // any output depth.
        while (!Directory.Exists(Path.Combine(root, "stubs", "supabase")))
        {
            // Path.GetDirectoryName returns null once the root is passed, which turns a missing
            // stubs folder into an exception rather than an endless loop.
            root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("stubs/supabase");
        }

        // UseShellExecute must be false for standard output to be redirected, and the redirect is
        // how the listening address is read back.
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var argument in new[]
        {
            Path.Combine(root, "stubs", "supabase", "supabase_standin.py"), "--port", "0", "--anon-key", AnonKey,
            "--account", Email, Password,
            "--device", Email, "desk-1", "Church desktop", "--device", Email, "desk-2", "Office laptop",
            "--church", "Grace Chapel", "--release", "2.0.0", DownloadUrl,
        })
        {
            // ArgumentList hands each entry over as one argument, so the password and device names
            // keep their spaces without any quoting.
            start.ArgumentList.Add(argument);
        }

        _process = Process.Start(start)!;
        // Blocks until the script prints its first line; a null here means output ended before any
        // line came.
        var line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The stand-in did not start.");
        // Keeps the text from the first "http" to the end of the line. Port 0 is passed to the
        // script, so the address is only known once it is printed.
        Url = line[(line.IndexOf("http", StringComparison.Ordinal))..];
    }

    /// <summary>Where the stand-in listens, on 127.0.0.1.</summary>
    public string Url { get; }

    public void Dispose()
    {
        // Kill, then WaitForExit, so the process has ended before its handle is released.
        _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}
