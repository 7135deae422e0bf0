/*
 * Manages native display surfaces through the miletec_output library, one surface per display
 * rectangle. Each surface is opened, moved, given scene documents as camelCase UTF-8 JSON, polled
 * for health and closed. Every native call catches a missing library, a nonzero return code or any
 * exception, logs it, and reports null, false or Lost instead of throwing. A lock-guarded set
 * records the handles that Open returned and that Close or CloseAll has not yet removed, and Count
 * reads that set. After Dispose has run CloseAll, every operation returns its failure value
 * without calling native code.
 */
namespace Miletec.Infrastructure.Interop;

using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Miletec.Core.Output;
using Miletec.Core.Screens;

/// <summary>
/// Output surfaces backed by <c>miletec_output</c>: one native surface per display,
/// showing replaceable scene documents.</summary>
public sealed class NativeDisplaySurfaces : IDisplaySurfaces, IDisposable
{
    private const string LibraryName = "miletec_output";
    /// <summary>
    /// Each native entry point returns 0 for success, and any other value is logged as a refusal
    /// together with that code.
    /// </summary>
    private const int Ok = 0;
    /// <summary>One serializer configuration for the wire contract with the native scene decoder.</summary>
    private static readonly JsonSerializerOptions SceneJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly ILogger<NativeDisplaySurfaces> logger;
    /// <summary>
    /// Native handles are unsigned, but they are stored and returned as long, and every method
    /// casts them back to ulong before a native call. A handle above long.MaxValue therefore
    /// appears negative to callers but still round-trips unchanged.
    /// </summary>
    private readonly HashSet<long> handles = [];
    private readonly Lock gate = new();
    private bool disposed;

    public NativeDisplaySurfaces(ILogger<NativeDisplaySurfaces> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public int Count
    {
        get
        {
            using (this.gate.EnterScope())
            {
                return this.handles.Count;
            }
        }
    }

    public long? Open(DisplayDevice display)
    {
        ArgumentNullException.ThrowIfNull(display);
        if (this.disposed)
        {
            return null;
        }

        try
        {
            // Open returns null when the surface is disposed, when the library cannot be loaded,
            // when the call throws, or when the native code refuses. In each of those cases
            // nothing is added to the handle set.
            int rc = OutputOpen(display.Left, display.Top, display.Width, display.Height, out ulong handle);
            if (rc != Ok)
            {
                InteropLogMessages.RendererRefused(this.logger, "miletec_output_open", rc);
                return null;
            }

            lock (this.gate)
            {
                _ = this.handles.Add((long)handle);
            }

            return (long)handle;
        }
        catch (DllNotFoundException ex)
        {
            InteropLogMessages.RendererLoadFailed(this.logger, ex);
            return null;
        }
        catch (Exception ex)
        {
            InteropLogMessages.RendererFailed(this.logger, ex);
            return null;
        }
    }

    public bool Move(long handle, DisplayDevice display)
    {
        ArgumentNullException.ThrowIfNull(display);
        // The handle is passed straight to native code without checking that it is in the tracked
        // set, so the native side decides whether it is valid.
        return this.Try("miletec_output_move", () => OutputMove((ulong)handle, display.Left, display.Top, display.Width, display.Height));
    }

    public bool Show(long handle, OutputScene scene)
    {
        ArgumentNullException.ThrowIfNull(scene);
        byte[] document;
        try
        {
            // A serialization failure is logged and reported as false before any native call is
            // made. The native side receives the bytes with an explicit length, and GetBytes adds
            // no terminator.
            document = System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(scene, SceneJsonOptions));
        }
        catch (Exception ex)
        {
            InteropLogMessages.RendererFailed(this.logger, ex);
            return false;
        }

        return this.Try("miletec_output_scene", () => OutputScene((ulong)handle, document, (nuint)document.Length));
    }

    /// <returns>true when the native close call succeeded</returns>
    public bool Close(long handle)
    {
        // The handle is removed from the tracked set even when the native close fails. Count then
        // no longer includes it, while the method still reports the failure.
        bool result = this.Try("miletec_output_close", () => OutputClose((ulong)handle));
        lock (this.gate)
        {
            _ = this.handles.Remove(handle);
        }

        return result;
    }

    public DisplayHealth Health(long handle)
    {
        if (this.disposed)
        {
            return DisplayHealth.Lost;
        }

        try
        {
            // Only Good and Occluded are passed through. A nonzero return code, any other health
            // value, or an exception all yield Lost.
            return OutputHealth((ulong)handle, out int health) == Ok && health is (int)DisplayHealth.Good or (int)DisplayHealth.Occluded
                ? (DisplayHealth)health
                : DisplayHealth.Lost;
        }
        catch (Exception)
        {
            return DisplayHealth.Lost;
        }
    }

    public void CloseAll()
    {
        // The tracked set is cleared whatever the native close-all returns.
        _ = this.Try("miletec_output_close_all", static () => OutputCloseAll());
        lock (this.gate)
        {
            this.handles.Clear();
        }
    }

    public void Dispose()
    {
        if (this.disposed)
        {
            return;
        }

        // CloseAll must run before disposed is set, because Try returns false without calling
        // native code once disposed is true. In the reverse order, Dispose would skip the native
        // close-all.
        this.CloseAll();
        this.disposed = true;
    }

    /// <summary>
    /// Try is the shared wrapper for native calls that return only a status code. It turns the
    /// status and any exception into a bool, and it uses the entry-point name only for logging.
    /// </summary>
    private bool Try(string name, Func<int> call)
    {
        if (this.disposed)
        {
            return false;
        }

        try
        {
            int rc = call();
            if (rc != Ok)
            {
                InteropLogMessages.RendererRefused(this.logger, name, rc);
            }

            return rc == Ok;
        }
        catch (DllNotFoundException ex)
        {
            // A missing native library is logged separately from other failures, so a deployment
            // problem can be told apart from a runtime error.
            InteropLogMessages.RendererLoadFailed(this.logger, ex);
            return false;
        }
        catch (Exception ex)
        {
            InteropLogMessages.RendererFailed(this.logger, ex);
            return false;
        }
    }

    /// <summary>
    /// Every import uses the C calling convention with an exact entry-point name. The library is
    /// searched for only in the assembly's own directory.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "miletec_output_open", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputOpen(int left, int top, int width, int height, out ulong handle);

    [DllImport(LibraryName, EntryPoint = "miletec_output_scene", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputScene(ulong handle, byte[] document, nuint length);

    [DllImport(LibraryName, EntryPoint = "miletec_output_move", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputMove(ulong handle, int left, int top, int width, int height);

    [DllImport(LibraryName, EntryPoint = "miletec_output_close", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputClose(ulong handle);

    [DllImport(LibraryName, EntryPoint = "miletec_output_close_all", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputCloseAll();

    [DllImport(LibraryName, EntryPoint = "miletec_output_health", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int OutputHealth(ulong handle, out int health);
}
