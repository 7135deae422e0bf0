/*
 * Manages NDI senders in the native library and tracks the handles it has opened. IsAvailable
 * probes the runtime once and caches the answer. Open creates a sender and records its handle in a
 * set guarded by gate, while Rename, SetQuality, Show and Close forward to native code through one
 * Send helper that returns true only for Ok. CloseAll clears the set and issues a single close-all
 * call, and Dispose runs it before blocking further calls. Native calls run outside the lock,
 * which guards only the handle set.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Miletec.Core.Output;

namespace Miletec.Infrastructure.Interop;

public sealed class NativeNdiSenders(ILogger<NativeNdiSenders> logger) : INdiSenders, IDisposable
{
    private const string Library = "miletec_output";

    /// <summary>
    /// NotAvailable is treated specially only in Open, where it returns null without logging.
    /// </summary>
    private const int Ok = 0;
    private const int NotAvailable = 5;

    private readonly ILogger<NativeNdiSenders> logger = logger ?? throw new ArgumentNullException(nameof(logger));
    /// <summary>
    /// Null until the first probe. After that it caches the result, so a false from a load failure
    /// is never re-probed.
    /// </summary>
    private bool? available;
    private bool disposed;

    /// <summary>
    /// Only a return value of exactly 1 counts as available.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_available")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Available();

    /// <summary>
    /// Writes the loaded library's path into the buffer and returns its byte length, or a value of
    /// 0 or less when it has none.
    /// </summary>
    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_source")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Loaded(byte[] buffer, UIntPtr bufferLength);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_open")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Open(
        byte[] name,
        UIntPtr nameLength,
        int width,
        int height,
        int frameRate,
        out ulong senderHandle);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_rename")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Rename(ulong senderHandle, byte[] name, UIntPtr nameLength);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_quality")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Quality(ulong senderHandle, int lines);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_scene")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Publish(
        ulong senderHandle,
        byte[] scene,
        UIntPtr sceneLength);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_close")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int Close(ulong senderHandle);

    [DllImport(
        Library,
        ExactSpelling = true,
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "miletec_ndi_close_all")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int CloseAllSenders();

    /// <summary>
    /// Scenes are sent as camelCase JSON, with null properties omitted.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    // HANDLES WE HAVE OPENED.
    private readonly HashSet<long> open = [];
    private readonly Lock gate = new();

    /// <summary>
    /// The first access probes the library and logs the result once, including the Source
    /// description when found. Later accesses return the cached value.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            if (available is { } knownAvailable)
            {
                return knownAvailable;
            }

            bool found;
            try
            {
                found = Available() == 1;
            }
            catch (DllNotFoundException exception)
            {
                InteropLogMessages.RendererLoadFailed(logger, exception);
                found = false;
            }
            catch (Exception exception)
            {
                InteropLogMessages.RendererFailed(logger, exception);
                found = false;
            }

            // The answer is cached before logging, so the log lines are written only on the first
            // probe.
            available = found;

            if (found)
            {
                InteropLogMessages.NdiAvailable(logger, Source());
            }
            else
            {
                InteropLogMessages.NdiRuntimeMissing(logger);
            }

            return found;
        }
    }

    /// <summary>
    /// Counts the handles still recorded, which may differ from the senders alive in native code.
    /// </summary>
    public int Count
    {
        get
        {
            lock (gate)
            {
                return open.Count;
            }
        }
    }

    /// <summary>
    /// Returns null when the instance is disposed, the runtime is unavailable, native code refuses,
    /// or a call throws. Otherwise it returns the new handle.
    /// </summary>
    public long? Open(string name, int width, int height, NdiQuality quality)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        if (disposed || !IsAvailable)
        {
            return null;
        }

        // THE NAME TRAVELS AS BYTES, NOT AS A CONVERTED POINTER.
        var bytes = Encoding.UTF8.GetBytes(name);

        try
        {
            var status = Open(
                bytes,
                (UIntPtr)bytes.Length,
                width,
                height,
                NdiQualities.Lines(quality),
                out var handle);

            // A NotAvailable status returns null without the refusal log.
            if (status == NotAvailable)
            {
                return null;
            }

            if (status != Ok)
            {
                InteropLogMessages.RendererRefused(logger, "NDI open", status);
                return null;
            }

            lock (gate)
            {
                // Handles are stored as long; the unchecked casts round-trip, so a handle above
                // long.MaxValue turns negative here and becomes the same ulong again in later
                // calls.
                open.Add((long)handle);
            }

            return (long)handle;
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

    /// <summary>
    /// The name is validated and encoded before Send, so a blank name throws even when disposed.
    /// </summary>
    public bool Rename(long handle, string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        var bytes = Encoding.UTF8.GetBytes(name);

        return Send("NDI rename", () => Rename((ulong)handle, bytes, (UIntPtr)bytes.Length));
    }

    public bool SetQuality(long handle, NdiQuality quality) =>
        Send("NDI quality", () => Quality((ulong)handle, NdiQualities.Lines(quality)));

    /// <summary>
    /// Serialization failures are logged and return false before any native call.
    /// </summary>
    public bool Show(long handle, OutputScene scene)
    {
        ArgumentNullException.ThrowIfNull(scene);

        byte[] bytes;
        try
        {
            bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(scene, Json));
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return false;
        }

        return Send(
            "NDI scene",
            () => Publish((ulong)handle, bytes, (UIntPtr)bytes.Length));
    }

    public bool Close(long handle)
    {
        // The handle is removed from the set whatever the native result, so a failed close is no
        // longer counted.
        var closed = Send("NDI close", () => Close((ulong)handle));

        lock (gate)
        {
            open.Remove(handle);
        }

        return closed;
    }

    /// <summary>
    /// The set is snapshotted and cleared under the lock, and the native call runs outside it.
    /// </summary>
    public void CloseAll()
    {
        bool hadAny;
        lock (gate)
        {
            hadAny = open.Count > 0;
            open.Clear();
        }

        // SKIPPED ENTIRELY WHEN NOTHING HAS BEEN OPENED.
        if (hadAny)
        {
            Send("NDI close", () => CloseAllSenders());
        }
    }

    /// <summary>
    /// CloseAll must run before disposed is set, because Send returns false once disposed and the
    /// close-all call would be skipped.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        CloseAll();
        disposed = true;
    }

    // ---------------------------------------------------------------- INTERNALS

    // Falls back where the native library cannot resolve its own path.
    private static string Source()
    {
        try
        {
            // If the reported length exceeds 1024, GetString throws, and the catch below returns
            // the generic label.
            var buffer = new byte[1024];
            var length = Loaded(buffer, (UIntPtr)buffer.Length);
            if (length <= 0)
            {
                return "native library";
            }

            var path = Encoding.UTF8.GetString(buffer, 0, length);

            // A LIBRARY BESIDE THE RUNNING APPLICATION COUNTS AS INSTALLED.
            var installed = string.Equals(
                Path.GetDirectoryName(Path.GetFullPath(path)),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(AppContext.BaseDirectory)),
                StringComparison.OrdinalIgnoreCase)
                    ? "installed"
                    : "development";

            // Appends the file version when present, giving "installed, " or "development, "
            // followed by it.
            var version = FileVersionInfo.GetVersionInfo(path).FileVersion;
            return version is { Length: > 0 } ? $"{installed}, {version}" : installed;
        }
        catch (Exception)
        {
            return "native library";
        }
    }

    /// <summary>
    /// Returns false when disposed, unavailable, refused with a nonzero status, or on any
    /// exception.
    /// </summary>
    private bool Send(string description, Func<int> send)
    {
        if (disposed || !IsAvailable)
        {
            return false;
        }

        try
        {
            var status = send();
            if (status != Ok)
            {
                InteropLogMessages.RendererRefused(logger, description, status);
            }

            return status == Ok;
        }
        catch (DllNotFoundException exception)
        {
            InteropLogMessages.RendererLoadFailed(logger, exception);
            return false;
        }
        catch (Exception exception)
        {
            InteropLogMessages.RendererFailed(logger, exception);
            return false;
        }
    }
}
