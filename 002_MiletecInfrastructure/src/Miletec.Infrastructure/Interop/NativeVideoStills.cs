/*
 * Grabs one still frame from a video file through a native call, off the calling thread. TakeAsync
 * rejects bad arguments with an already-completed null result and otherwise runs CaptureOnce on
 * the thread pool. CaptureOnce fills a buffer sized for the largest allowed frame, checks the
 * reported size, and copies out only the used bytes. Every failure becomes null.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Miletec.Core.Playback;

namespace Miletec.Infrastructure.Interop;

public sealed class NativeVideoStills(ILogger<NativeVideoStills> logger) : IVideoStills
{
    private const string Library = "miletec_output";

    private readonly ILogger<NativeVideoStills> logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Status 1 means success, a negative status is a refusal, and [Out] copies the written pixels
    /// back into the managed buffer.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_video_still")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Still(
        byte[] path,
        UIntPtr pathLength,
        uint atMilliseconds,
        int maxWidth,
        int maxHeight,
        [Out] byte[] buffer,
        UIntPtr bufferLength,
        out int width,
        out int height);

    public Task<VideoStill?> TakeAsync(
        string path,
        TimeSpan at,
        int maxWidth,
        int maxHeight,
        CancellationToken cancellationToken)
    {
        // Width and height must lie between 2 and 1920, so the largest buffer is 1920×1920×4 =
        // 14,745,600 bytes, which fits in int.
        if (string.IsNullOrEmpty(path)
            || maxWidth is < 2 or > 1920
            || maxHeight is < 2 or > 1920
            || at < TimeSpan.Zero)
        {
            return Task.FromResult<VideoStill?>(null);
        }

        // The token only prevents the task from starting; once the native call runs, it is not
        // interrupted.
        return Task.Run(() => CaptureOnce(path, at, maxWidth, maxHeight), cancellationToken);
    }

    private VideoStill? CaptureOnce(string path, TimeSpan at, int maxWidth, int maxHeight)
    {
        var utf8 = System.Text.Encoding.UTF8.GetBytes(path);

        // Tightly packed, 4 bytes per pixel.
        var buffer = new byte[maxWidth * maxHeight * 4];
        // Clamped to uint.MaxValue, and the cast drops fractions: 1500.7 ms becomes 1500.
        var milliseconds = (uint)Math.Min(at.TotalMilliseconds, uint.MaxValue);

        try
        {
            var status = Still(
                utf8,
                (UIntPtr)utf8.Length,
                milliseconds,
                maxWidth,
                maxHeight,
                buffer,
                (UIntPtr)buffer.Length,
                out var width,
                out var height);

            // Zero or positive non-1 statuses return null silently.
            if (status != 1)
            {
                // NEGATIVE STATUS CODES ARE CONVERTED TO THEIR POSITIVE VALUE FOR LOGGING.
                if (status < 0)
                {
                    InteropLogMessages.RendererRefused(logger, "Still", -status);
                }

                return null;
            }

            // Reported dimensions outside 1 to the requested maximum are rejected, so the slice
            // below stays inside the buffer.
            if (width < 1 || height < 1 || width > maxWidth || height > maxHeight)
            {
                return null;
            }

            // Rows are packed, so the image is the buffer's prefix; 640×360 copies 921,600 bytes.
            return new VideoStill(width, height, buffer.AsSpan(0, width * height * 4).ToArray());
        }
        catch (DllNotFoundException exception)
        {
            InteropLogMessages.RendererLoadFailed(logger, exception);
            return null;
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return null;
        }
    }
}
