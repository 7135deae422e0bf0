namespace Miletec.Core.Playback;

/// <summary>
/// One new decoded frame on a preview renderer, stamped and measured.
/// </summary>
/// <param name="Number">A counter that rises with each frame the decoder shows.</param>
/// <param name="Width">The picture's width in pixels.</param>
/// <param name="Height">The picture's height in pixels.</param>
public readonly record struct PreviewFrame(ulong Number, int Width, int Height);
