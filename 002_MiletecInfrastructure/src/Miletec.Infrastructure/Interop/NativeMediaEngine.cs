/*
 * Wraps a native media player behind IMediaEngine. Open sends the UTF-8 path and the starting
 * settings and returns the start value reported by native code. Every control method passes
 * through one numbered-command entry point, Read polls a status struct and turns it into a
 * PlayerReading, and CopyPreview fills a caller-owned pixel buffer. The libraryMissing flag is set
 * by the first DllNotFoundException from any call, and from then on every call returns early, like
 * a disposed instance. Native errors and exceptions are logged and become a failure result, Idle
 * or null, so past the argument checks nothing is thrown to callers.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Miletec.Core.Playback;
using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Interop;

public sealed class NativeMediaEngine(ILogger<NativeMediaEngine> logger) : IMediaEngine, IDisposable
{
    private const string Library = "miletec_output";

    /// <summary>
    /// With AssemblyDirectory as the search path, the library is looked up beside this assembly.
    /// The path crosses as a byte array plus an explicit byte length, not as a marshalled string,
    /// so native code receives the exact UTF-8 bytes.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_player_open")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Open(
        byte[] path,
        UIntPtr pathLength,
        int repeatAll,
        double volume,
        int muted,
        out ulong verifiedStart);

    /// <summary>
    /// One entry point carries every control command. It takes one of the Cmd codes below and a
    /// double, where booleans are sent as 0 or 1 and a seek position in seconds.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_player_command")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Command(int command, double value);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_player_close")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int ClosePlayer();

    /// <summary>
    /// Ok is the success status for Open, Command, Close and Status. The command codes must match
    /// the numbering the native library expects.
    /// </summary>
    private const int Ok = 0;
    private const int CmdPlay = 1;
    private const int CmdPause = 2;
    private const int CmdSeek = 3;
    private const int CmdVolume = 4;
    private const int CmdMuted = 5;
    private const int CmdRepeat = 6;
    private const int CmdHeard = 7;

    /// <summary>
    /// The native side fills the struct in place, so the struct's field order and sizes must match
    /// its layout.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_player_status")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int PlayerStatus(out PlayerStatusData status);

    /// <summary>
    /// Preview reports success as 1 rather than Ok, and CopyPreview checks for that value.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_player_preview")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Preview(
        byte[] buffer,
        UIntPtr bufferLength,
        int maxWidth,
        int maxHeight,
        ulong seen,
        out ulong frame,
        out int width,
        out int height);

    private readonly ILogger<NativeMediaEngine> logger = logger ?? throw new ArgumentNullException(nameof(logger));
    /// <summary>
    /// Set only by Fatal and never cleared, so one failed load disables this instance for good.
    /// </summary>
    private bool libraryMissing;
    private bool disposed;

    public Result<long> Open(string fullPath, PlaybackSettings settings)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fullPath);
        ArgumentNullException.ThrowIfNull(settings);

        if (disposed)
        {
            return Result<long>.Failure(PlaybackRules.CannotOpen);
        }

        if (libraryMissing)
        {
            return Result<long>.Failure(PlaybackRules.CannotOpen);
        }

        // The length sent is in bytes, not characters; for example, "é.mp4" is 5 characters but 6
        // bytes.
        var bytes = System.Text.Encoding.UTF8.GetBytes(fullPath);

        try
        {
            // Only RepeatMode.One becomes 1, and every other mode is sent as 0. Volume is clamped
            // before it crosses.
            var status = Open(
                bytes,
                (UIntPtr)bytes.Length,
                settings.Repeat == RepeatMode.One ? 1 : 0,
                PlaybackRules.ClampVolume(settings.Volume),
                settings.IsMuted ? 1 : 0,
                out var verifiedStart);

            if (status != Ok)
            {
                InteropLogMessages.RendererRefused(logger, "Playback", status);
                return Result<long>.Failure(PlaybackRules.CannotOpen);
            }

            // Clamps the unsigned value so the cast cannot wrap to a negative number;
            // ulong.MaxValue becomes long.MaxValue.
            var start = (long)Math.Min(verifiedStart, long.MaxValue);
            InteropLogMessages.MediaFileOpened(logger, start);
            return Result<long>.Success(start);
        }
        catch (DllNotFoundException exception)
        {
            // Marks the library as missing, so later calls skip native code instead of failing
            // again.
            Fatal(exception);
            return Result<long>.Failure(PlaybackRules.CannotOpen);
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return Result<long>.Failure(PlaybackRules.CannotOpen);
        }
    }

    /// <summary>
    /// Play and Pause carry no argument and send 0 as the value.
    /// </summary>
    void IMediaEngine.Play() => Send(CmdPlay, 0);
    void IMediaEngine.Pause() => Send(CmdPause, 0);

    /// <summary>
    /// Negative positions are clamped to 0; for example, -2 s seeks to 0 seconds.
    /// </summary>
    public void Seek(TimeSpan position) => Send(CmdSeek, Math.Max(0, position.TotalSeconds));

    public void SetVolume(double volume) => Send(CmdVolume, PlaybackRules.ClampVolume(volume));

    public void SetMuted(bool muted) => Send(CmdMuted, muted ? 1 : 0);

    public void SetRepeat(RepeatMode repeat) => Send(CmdRepeat, repeat == RepeatMode.One ? 1 : 0);

    public void SetHeardInRoom(bool heard) => Send(CmdHeard, heard ? 1 : 0);

    /// <summary>
    /// Close does not check disposed, and sends directly through the string-described Send overload
    /// rather than the command path, which drops commands once disposed.
    /// </summary>
    public void Close()
    {
        if (libraryMissing)
        {
            return;
        }

        Send("close", () => ClosePlayer());
    }

    public PlayerReading Read()
    {
        if (libraryMissing || disposed)
        {
            return PlayerReading.Idle;
        }

        try
        {
            if (PlayerStatus(out var status) != Ok)
            {
                return PlayerReading.Idle;
            }

            // A state number outside the enum is reported as Failed; for example, 42 becomes
            // PlaybackState.Failed.
            var state = Enum.IsDefined(typeof(PlaybackState), (PlaybackState)status.State)
                ? (PlaybackState)status.State
                : PlaybackState.Failed;

            // Position is clamped as in Open. Elapsed and Duration go through Length, which maps
            // non-finite or non-positive seconds to zero.
            return new PlayerReading(
                (long)Math.Min(status.Position, long.MaxValue),
                state,
                Length(status.Elapsed),
                Length(status.Duration),
                status.IsComplete != 0);
        }
        catch (DllNotFoundException exception)
        {
            Fatal(exception);
            return PlayerReading.Idle;
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return PlayerReading.Idle;
        }
    }

    public PreviewFrame? CopyPreview(byte[] buffer, int maxWidth, int maxHeight, ulong seen)
    {
        ArgumentNullException.ThrowIfNull(buffer);

        // The buffer must hold maxWidth × maxHeight × 4 bytes, computed as long so large sizes
        // cannot overflow int; 2000×2000 needs 16,000,000 bytes. Anything smaller than 2×2 is
        // rejected.
        if (libraryMissing || disposed || maxWidth < 2 || maxHeight < 2
            || buffer.Length < (long)maxWidth * maxHeight * 4)
        {
            return null;
        }

        try
        {
            var status = Preview(
                buffer,
                (UIntPtr)buffer.Length,
                maxWidth,
                maxHeight,
                seen,
                out var frame,
                out var width,
                out var height);

            // A frame is returned only for status 1 with positive dimensions inside the requested
            // maximums; otherwise the result is null.
            return status != 1 || width <= 0 || height <= 0 || width > maxWidth || height > maxHeight
                ? null
                : new PreviewFrame(frame, width, height);
        }
        catch (DllNotFoundException exception)
        {
            Fatal(exception);
            return null;
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return null;
        }
    }

    /// <summary>
    /// A second call returns early, so Dispose sends the native close only once.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        Close();
        disposed = true;
    }

    // ---------------------------------------------------------------- INTERNALS

    private static TimeSpan Length(double seconds) =>
        !double.IsFinite(seconds) || seconds <= 0
            ? TimeSpan.Zero
            : TimeSpan.FromSeconds(Math.Min(seconds, TimeSpan.MaxValue.TotalSeconds / 2));

    /// <summary>
    /// Unlike the string overload, this one also drops commands after disposal.
    /// </summary>
    private void Send(int command, double value)
    {
        if (libraryMissing || disposed)
        {
            return;
        }

        Send("control", () => Command(command, value));
    }

    /// <summary>
    /// Shared by Close and every command: a nonzero status is logged with the description, and
    /// exceptions are logged, not rethrown.
    /// </summary>
    private void Send(string description, Func<int> send)
    {
        if (libraryMissing)
        {
            return;
        }

        try
        {
            var status = send();
            if (status != Ok)
            {
                InteropLogMessages.RendererRefused(logger, "Player " + description, status);
            }
        }
        catch (DllNotFoundException exception)
        {
            Fatal(exception);
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
        }
    }

    private void Fatal(DllNotFoundException exception)
    {
        libraryMissing = true;
        InteropLogMessages.RendererLoadFailed(logger, exception);
    }

    /// <summary>
    /// Field order and sizes must match the native struct. The two reserved ints are never read
    /// here but are part of that layout.
    /// </summary>
    private struct PlayerStatusData
    {
        public ulong Position;
        public double Elapsed;
        public double Duration;
        public int State;
        public int IsComplete;
        public int Reserved;
        public int ReservedExtra;
    }
}
