namespace Miletec.Core.Capture;

/// <summary>The cameras and sound inputs attached.</summary>
public interface ICaptureDevices
{
    IReadOnlyList<CaptureDevice> List(CaptureKind kind);

    /// <summary>Whether the device delivers a signal; null when that is not known.</summary>
    bool? IsReceiving(CaptureKind kind, string device);
}
