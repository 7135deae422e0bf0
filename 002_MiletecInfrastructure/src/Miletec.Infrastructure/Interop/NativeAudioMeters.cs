/*
 * Reads a left and right level for one device key from the native output library and returns each
 * as a value in 0..1. It returns null when the key is empty or too long, when the renderer does
 * not report success, or when the call throws. A missing library sets a flag, and every later read
 * then returns null without calling again. Other exceptions are logged, and the next read tries
 * again.
 */
#nullable enable

namespace Miletec.Infrastructure.Interop;

using System;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Extensions.Logging;

using Miletec.Core.Output;

/// <summary>Per-device audio levels from the output renderer.</summary>
public sealed class NativeAudioMeters : IAudioMeters
{
    private readonly ILogger<NativeAudioMeters> logger;

    // After a missing-library fault every further read is skipped: audio metering is
    // decoration.
    private bool unloadable;

    /// <summary>Creates the meters.</summary>
    public NativeAudioMeters(ILogger<NativeAudioMeters> logger)
        => this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <inheritdoc/>
    public AudioLevel? Read(string key)
    {
        if (this.unloadable || string.IsNullOrEmpty(key)) return null;
        var utf8 = Encoding.UTF8.GetBytes(key);
        // The limit counts UTF-8 bytes, not characters, so a 40-character key of two-byte
        // characters (80 bytes) is refused.
        if (utf8.Length > MaxName) return null;

        try
        {
            // Only a return of exactly 1 yields a reading; any other value gives null.
            if (miletec_meter_read(utf8, (UIntPtr)utf8.Length, out var left, out var right) != 1) return null;
            return new AudioLevel(Clean(left), Clean(right));
        }
        catch (DllNotFoundException fault)
        {
            this.unloadable = true;
            InteropLogMessages.RendererLoadFailed(this.logger, fault);
            return null;
        }
        catch (Exception fault)
        {
            InteropLogMessages.RendererFailed(this.logger, fault);
            return null;
        }
    }

    /// <summary>
    /// NaN or infinity becomes 0; finite values are clamped, so 1.3 gives 1.0 and -0.2 gives 0.0.
    /// </summary>
    private static double Clean(float value)
        => float.IsFinite(value) ? Math.Clamp(value, 0.0, 1.0) : 0.0;

    [DllImport("miletec_output", EntryPoint = "miletec_meter_read", ExactSpelling = true,
               CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int miletec_meter_read(byte[] key, nuint keyLength, out float left, out float right);

    // The longest endpoint id a computer produces is well under this.
    private const int MaxName = 64;
}
