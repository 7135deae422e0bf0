namespace Miletec.Core.Capture;

/// <summary>A kind of capture device. The number is the native engine's.</summary>
public enum CaptureKind
{
    /// <summary>Cameras and capture cards.</summary>
    Video = 0,

    /// <summary>Microphones and line inputs.</summary>
    Audio = 1,
}
