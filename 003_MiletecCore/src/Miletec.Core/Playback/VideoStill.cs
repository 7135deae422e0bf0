namespace Miletec.Core.Playback;

/// <summary>One decoded frame's pixels.</summary>
public sealed record VideoStill(int Width, int Height, byte[] Pixels);
