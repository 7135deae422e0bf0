using System.Runtime.InteropServices;

namespace Miletec.Infrastructure.Interop;

/// <summary>
/// Narrows where the process loads DLLs from, so a file planted in the working folder or on the
/// <c>PATH</c> is never picked up in place of a system or Miletec library.
/// </summary>
public static class DllSearchPath
{
    /// <summary>LOAD_LIBRARY_SEARCH_DEFAULT_DIRS: the program's folder, System32 and added folders.</summary>
    private const uint SearchDefaultDirs = 0x00001000;

    /// <summary>
    /// Applies the narrowed search; <see langword="false"/> when Windows refused it.
    /// </summary>
    /// <remarks>
    /// Off Windows there is no such search to narrow, so there is nothing to refuse.
    /// </remarks>
    public static bool TryNarrow()
    {
        return !OperatingSystem.IsWindows() || SetDefaultDllDirectories(SearchDefaultDirs);
    }

    [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetDefaultDllDirectories(uint directoryFlags);
}
