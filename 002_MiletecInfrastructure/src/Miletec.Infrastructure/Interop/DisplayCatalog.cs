/*
 * Reads the active display arrangement through Windows' display configuration API and turns each
 * usable path into a DisplayDevice, and re-raises the system's display-settings notification as
 * Changed. List asks for buffer sizes, then queries paths and modes. It repeats that pair while
 * the query says the buffers were too small. For each path it takes the desktop position and size
 * from the path's source mode, then asks for the target's monitor names and the source's GDI name
 * to build the id and label. A failed read is logged and gives an empty list rather than an
 * exception.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Miletec.Core.Screens;

namespace Miletec.Infrastructure.Interop;

/// <summary>
/// The displays connected to this computer, from Windows' display configuration: each active path's
/// monitor with its place on the desktop. A display's id is the monitor's device path, which stays the
/// same across restarts and rearrangements, so a screen can remember the display it goes on.
/// </summary>
public sealed class DisplayCatalog : IDisplayCatalog, IDisposable
{
    /// <summary>
    /// Passed to both the size request and the query, so the counts from the first describe the
    /// same set of paths the second returns.
    /// </summary>
    private const uint OnlyActivePaths = 2;
    private const int Success = 0;
    private const int InsufficientBuffer = 122;
    private const int SourceMode = 1;
    /// <summary>
    /// A path whose source mode index is this value has no source mode; List skips such paths.
    /// </summary>
    private const uint NoMode = uint.MaxValue;
    /// <summary>
    /// Request types written into DeviceInfoHeader; they select which name structure
    /// DisplayConfigGetDeviceInfo fills.
    /// </summary>
    private const int GetSourceName = 1;
    private const int GetTargetName = 2;

    private readonly ILogger<DisplayCatalog> logger;
    private bool disposed;

    public DisplayCatalog(ILogger<DisplayCatalog> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Windows tells every process when a display is added, removed or rearranged.
        if (OperatingSystem.IsWindows())
        {
            // The event is static, so it keeps this instance reachable until Dispose removes the
            // handler.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }
    }

    /// <summary>Raised when a display is connected, disconnected or rearranged; off the UI thread.</summary>
    public event EventHandler? Changed;

    /// <summary>The active displays, the primary one marked; empty when the arrangement can't be read.</summary>
    public IReadOnlyList<DisplayDevice> List()
    {
        try
        {
            int rc;
            PathInfo[] paths;
            ModeInfo[] modes;
            // Sizes and query are repeated as a pair: if displays are added between the two calls,
            // the query reports InsufficientBuffer and fresh sizes are fetched.
            do
            {
                rc = GetDisplayConfigBufferSizes(OnlyActivePaths, out var pathCount, out var modeCount);
                if (rc != Success)
                {
                    InteropLogMessages.ReadArrangementFailed(logger, rc);
                    return [];
                }

                paths = new PathInfo[pathCount];
                modes = new ModeInfo[modeCount];
                // On return the query writes back how many entries it actually filled.
                rc = QueryDisplayConfig(OnlyActivePaths, ref pathCount, paths, ref modeCount, modes, 0);
                // Trimming to the filled counts means the bounds check on modes.Length below only
                // admits entries Windows wrote.
                Array.Resize(ref paths, (int)pathCount);
                Array.Resize(ref modes, (int)modeCount);
            }
            while (rc == InsufficientBuffer);

            if (rc != Success)
            {
                InteropLogMessages.ReadArrangementFailed(logger, rc);
                return [];
            }

            var displays = new List<DisplayDevice>(paths.Length);
            foreach (var path in paths)
            {
                // Skips a path with no source mode, an index past the trimmed mode array, or an
                // entry of another kind, since only a source mode carries the desktop position
                // used below.
                if (path.SourceModeIndex == NoMode || path.SourceModeIndex >= modes.Length
                    || modes[path.SourceModeIndex].InfoType != SourceMode)
                {
                    continue;
                }

                var mode = modes[path.SourceModeIndex];
                var target = new TargetName
                {
                    Header = new DeviceInfoHeader(GetTargetName, Marshal.SizeOf<TargetName>(), path.TargetAdapterLow, path.TargetAdapterHigh, path.TargetId),
                };
                var source = new SourceName
                {
                    Header = new DeviceInfoHeader(GetSourceName, Marshal.SizeOf<SourceName>(), path.SourceAdapterLow, path.SourceAdapterHigh, path.SourceId),
                };
                // A failed target lookup is not fatal; the GDI name stands in for both id and
                // label.
                var named = DisplayConfigGetDeviceInfo(ref target) == Success;
                var gdiName = DisplayConfigGetDeviceInfo(ref source) == Success ? source.GdiDeviceName : string.Empty;

                // Prefers the monitor device path; when that lookup failed or returned empty, the
                // GDI name is used, and a path with neither is dropped.
                var id = named && !string.IsNullOrEmpty(target.MonitorDevicePath) ? target.MonitorDevicePath : gdiName;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                var name = named && !string.IsNullOrEmpty(target.MonitorFriendlyDeviceName)
                    ? target.MonitorFriendlyDeviceName
                    : gdiName;

                // The primary display is the one whose top-left corner is the desktop's origin.
                displays.Add(new DisplayDevice(id, name, (int)mode.Width, (int)mode.Height, mode.X, mode.Y,
                    mode.X == 0 && mode.Y == 0));
            }

            return displays;
        }
        catch (Exception exception)
        {
            // Off Windows, or when user32 can't be loaded, the native calls throw and land here,
            // so callers still get an empty list.
            InteropLogMessages.ArrangementUnreadable(logger, exception);
            return [];
        }
    }

    public void Dispose()
    {
        // A second Dispose does nothing, so the handler is removed at most once.
        if (disposed)
        {
            return;
        }

        disposed = true;
        if (OperatingSystem.IsWindows())
        {
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        }
    }

    /// <summary>
    /// Runs on whatever thread the system raises the event on.
    /// </summary>
    private void OnDisplaySettingsChanged(object? sender, EventArgs e) => Changed?.Invoke(this, EventArgs.Empty);

    // ---------------------------------------------------------------- WINDOWS DISPLAY CONFIGURATION

    [StructLayout(LayoutKind.Explicit, Size = 72)]
    private struct PathInfo
    {
        /// <summary>
        /// The fixed Size on the struct, not these few fields, sets the element stride Windows
        /// writes into the array; fields List does not read are left undeclared.
        /// </summary>
        [FieldOffset(0)] public uint SourceAdapterLow;
        [FieldOffset(4)] public int SourceAdapterHigh;
        [FieldOffset(8)] public uint SourceId;
        [FieldOffset(12)] public uint SourceModeIndex;
        [FieldOffset(20)] public uint TargetAdapterLow;
        [FieldOffset(24)] public int TargetAdapterHigh;
        [FieldOffset(28)] public uint TargetId;
    }

    /// <summary>
    /// As with PathInfo, the explicit Size keeps each element as wide as Windows writes it, so
    /// indexing by SourceModeIndex reaches the right entry.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    private struct ModeInfo
    {
        [FieldOffset(0)] public int InfoType;
        [FieldOffset(16)] public uint Width;
        [FieldOffset(20)] public uint Height;
        [FieldOffset(28)] public int X;
        [FieldOffset(32)] public int Y;
    }

    /// <summary>
    /// Sequential layout keeps these five fields in order at the front of TargetName and
    /// SourceName, where the native call expects the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private readonly struct DeviceInfoHeader(int type, int size, uint adapterLow, int adapterHigh, uint id)
    {
        public readonly int Type = type;
        public readonly int Size = size;
        public readonly uint AdapterLow = adapterLow;
        public readonly int AdapterHigh = adapterHigh;
        public readonly uint Id = id;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TargetName
    {
        public DeviceInfoHeader Header;
        public uint Flags;
        public int OutputTechnology;
        public ushort EdidManufactureId;
        public ushort EdidProductCodeId;
        public uint ConnectorInstance;
        /// <summary>
        /// ByValTStr with SizeConst lays out a fixed inline UTF-16 buffer of that many characters;
        /// the marshaller reads the string up to its first NUL.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string MonitorFriendlyDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string MonitorDevicePath;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SourceName
    {
        public DeviceInfoHeader Header;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string GdiDeviceName;
    }

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int GetDisplayConfigBufferSizes(uint flags, out uint pathCount, out uint modeCount);

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int QueryDisplayConfig(uint flags, ref uint pathCount, [Out] PathInfo[] paths,
        ref uint modeCount, [Out] ModeInfo[] modes, nint topology);

    /// <summary>
    /// Two overloads of the same entry point, one per request structure, so each is passed by
    /// reference with its own layout.
    /// </summary>
    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int DisplayConfigGetDeviceInfo(ref TargetName request);

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int DisplayConfigGetDeviceInfo(ref SourceName request);
}
