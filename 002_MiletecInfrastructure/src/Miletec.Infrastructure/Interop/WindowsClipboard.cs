/*
 * Reads Unicode text from the Windows clipboard through user32 and kernel32, bounded by a caller's
 * character limit. ReadText first checks that text is offered, then opens the clipboard through
 * Open, which retries briefly. It locks the clipboard's memory block and copies characters up to
 * the first NUL, the block's end or the limit. It then unlocks and closes in reverse order through
 * nested finally blocks. No text, a busy clipboard, a failed lock or a missing native library all
 * give null.
 */
using System.Runtime.InteropServices;
using Miletec.Core.Abstractions;

namespace Miletec.Infrastructure.Interop;

/// <summary>
/// The Windows clipboard's text (CF_UNICODETEXT), read straight through user32 so that
/// Infrastructure needs no UI framework.
/// </summary>
public sealed class WindowsClipboard : IClipboard
{
    private const uint UnicodeText = 13;

    // Another program may hold the clipboard for a moment; a paste tries a few times before giving up.
    private const int Attempts = 5;
    private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(20);

    /// <summary>The clipboard's text, cut at <paramref name="maxLength"/> characters, or null when it holds none.</summary>
    public string? ReadText(int maxLength)
    {
        // Zero is allowed: with text available the scan below stops at once and an empty string is
        // returned.
        ArgumentOutOfRangeException.ThrowIfNegative(maxLength);

        try
        {
            // The format check runs before opening, so the clipboard is only held when it offers
            // text; a clipboard still busy after every attempt also yields null.
            if (!IsClipboardFormatAvailable(UnicodeText) || !Open())
            {
                return null;
            }

            try
            {
                // The handle belongs to the clipboard; this code only locks and unlocks it and
                // never frees it.
                var data = GetClipboardData(UnicodeText);
                var text = data == 0 ? 0 : GlobalLock(data);
                if (text == 0)
                {
                    return null;
                }

                try
                {
                    // The text ends at its NUL or where the clipboard's block ends, whichever comes first.
                    var chars = (int)Math.Min(maxLength, (long)(GlobalSize(data) / sizeof(char)));
                    // Example: a 12-byte block allows 6 characters; with maxLength 100 the limit
                    // stays 6, and text "abc" followed by NUL stops the scan at length 3.
                    var length = 0;
                    while (length < chars && Marshal.ReadInt16(text, length * sizeof(char)) != 0)
                    {
                        length++;
                    }

                    return Marshal.PtrToStringUni(text, length);
                }
                finally
                {
                    GlobalUnlock(data);
                }
            }
            finally
            {
                // Closing in finally releases the clipboard even when the lock failed or the read
                // threw.
                CloseClipboard();
            }
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }

    private static bool Open()
    {
        // Up to Attempts tries with Pause between them but not after the last, so a busy clipboard
        // costs at most four 20 ms pauses. Passing 0 opens it without an owning window.
        for (var attempt = 1; attempt <= Attempts; attempt++)
        {
            if (OpenClipboard(0))
            {
                return true;
            }

            if (attempt < Attempts)
            {
                Thread.Sleep(Pause);
            }
        }

        return false;
    }

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool IsClipboardFormatAvailable(uint format);

    [DllImport("user32", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool OpenClipboard(nint owner);

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseClipboard();

    [DllImport("user32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern nint GetClipboardData(uint format);

    [DllImport("kernel32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern nint GlobalLock(nint memory);

    [DllImport("kernel32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalUnlock(nint memory);

    [DllImport("kernel32", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern nuint GlobalSize(nint memory);
}
