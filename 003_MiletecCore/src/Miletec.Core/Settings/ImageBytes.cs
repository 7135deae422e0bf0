namespace Miletec.Core.Settings;

/// <summary>
/// Reads bytes of an image at an offset into the destination; how many it read, zero at the end.
/// </summary>
public delegate int ImageBytes(long offset, Span<byte> destination);
