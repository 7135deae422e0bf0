namespace Miletec.Core.Capture;

/// <summary>
/// Validates the camera identity strings a <see cref="CaptureDevice.Id"/> can carry
/// before they reach a shell.
/// </summary>
/// <remarks>
/// <para>
/// The identity strings from the Linux enumerator — <c>/dev/videoN</c> device paths,
/// the <c>.nonCapture</c> asset filenames of virtual entries — are spliced into a
/// shell command by the muxer. Any caller that accepts a device string from outside
/// the trusted enumerator (today a single JSON object built in JavaScript, in the
/// browser build) must run it through <see cref="IsDevice"/> or <see cref="Clean"/>
/// first.
/// </para>
/// <para>
/// This sits in Core, not in the Unix-only muxer assembly, on principle: a validator
/// needs no POSIX surface, and it must be testable on the plain Linux run path. Only
/// the quoting that <em>uses</em> the value lives with the shell.
/// </para>
/// </remarks>
public static class CameraValidation
{
    /// <summary>Longest device string accepted, in characters.</summary>
    public const int MaxDeviceLength = 1024;

    /// <summary>
    /// Longest human-readable camera name accepted, in characters — used when the
    /// name rides in on <see cref="CaptureDevice.Name"/>.
    /// </summary>
    public const int MaxNameLength = 256;

    /// <summary>
    /// True when <paramref name="device"/> is safe to splice into a shell as an FFmpeg
    /// capture device.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <c>/dev/videoN</c> nodes, URIs, and the <c>.nonCapture</c> asset filenames the
    /// Linux enumerator generates all fit a conservative printable run, so the check
    /// rejects only what a trusted source never produces: empty input, over-long
    /// input, line breaks, and any other control character. Quoting still applies
    /// downstream — this is defence in depth, not the sole control.
    /// </para>
    /// <para>
    /// <paramref name="device"/> is <c>string?</c> on purpose:
    /// <c>JSON.parse</c> hands us <c>null</c> as readily as a string, and a caller
    /// that trusted the type system would receive "false" — a silent pass through the
    /// always-allowed <c>-f lavfi</c> branch for a request nobody authored.
    /// </para>
    /// </remarks>
    /// <param name="device">The candidate device string; may be <c>null</c>.</param>
    /// <returns><c>true</c> when acceptable; otherwise <c>false</c>.</returns>
    public static bool IsDevice(string? device)
    {
        if (string.IsNullOrEmpty(device) || device.Length > MaxDeviceLength)
        {
            return false;
        }

        foreach (char c in device)
        {
            if (char.IsControl(c))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns <paramref name="device"/> when it is safe, or the empty string when it
    /// is not — the lenient sibling of <see cref="IsDevice"/> for callers that want
    /// rejection to behave like an absent value.
    /// </summary>
    /// <param name="device">The candidate device; may be <c>null</c>.</param>
    public static string Clean(string? device) =>
        IsDevice(device) ? device! : string.Empty;

    /// <summary>
    /// A camera's human-readable name with control characters dropped, cut at
    /// <see cref="MaxNameLength"/>; the empty string when nothing is left.
    /// </summary>
    /// <param name="name">The name the enumerator reported; may be <c>null</c>.</param>
    public static string CleanName(string? name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }

        var kept = new System.Text.StringBuilder(Math.Min(name.Length, MaxNameLength));
        foreach (char c in name)
        {
            if (kept.Length == MaxNameLength)
            {
                break;
            }

            if (!char.IsControl(c))
            {
                kept.Append(c);
            }
        }

        return kept.ToString().Trim();
    }
}
