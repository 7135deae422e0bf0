using Miletec.Core.Diagnostics;

namespace Miletec.Core.Capture;

/// <summary>
/// One capture input the user can pick — a USB HDMI capture device, a webcam,
/// or a system-audio loopback.
/// </summary>
/// <param name="Id">
/// The FFmpeg input identifier, e.g. <c>video=USB3.0 Video:audio=USB3.0 Audio</c>.
/// </param>
/// <param name="Name">A person-friendly label, used verbatim from the operator's machine.</param>
/// <param name="Kind">What sort of device this is.</param>
public sealed record CaptureDevice(string Id, string Name, CaptureKind Kind)
{
    /// <summary>
    /// Overrides the record's generated member listing, so anything that formats a device shows
    /// only its label.
    /// </summary>
    public override string ToString() => Name;
}
