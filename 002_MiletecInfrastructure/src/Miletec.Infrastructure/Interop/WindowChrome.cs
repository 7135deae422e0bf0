using System.Runtime.InteropServices;
using Miletec.Core.Abstractions;

namespace Miletec.Infrastructure.Interop;

/// <summary>
/// Paints a window's Windows frame through the Desktop Window Manager: the dark title bar and,
/// on Windows 11, the brand colour behind the caption. Older Windows ignores what it does not know.
/// </summary>
public sealed class WindowChrome : IWindowChrome
{
    private const int UseImmersiveDarkMode = 20;
    private const int CaptionColour = 35;

    public void UseDarkTitleBar(nint handle)
    {
        int on = 1;
        Set(handle, UseImmersiveDarkMode, ref on);
    }

    public void UseTitleBarColour(nint handle, byte r, byte g, byte b)
    {
        // COLORREF: 0x00BBGGRR.
        int colour = r | (g << 8) | (b << 16);
        Set(handle, CaptionColour, ref colour);
    }

    // The frame is decoration: without the DWM (or off Windows) the window keeps the default one.
    private static void Set(nint handle, int attribute, ref int value)
    {
        if (handle == 0)
        {
            return;
        }

        try
        {
            _ = DwmSetWindowAttribute(handle, attribute, ref value, sizeof(int));
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
        }
    }

    [DllImport("dwmapi", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);
}
