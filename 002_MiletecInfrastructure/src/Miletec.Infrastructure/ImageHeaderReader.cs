/*
 * Reads an image's width and height by giving ImageHeader.TryMeasure a callback that seeks the
 * stream to each requested offset and fills the buffer.
 */
using Miletec.Core.Settings;

namespace Miletec.Infrastructure;

internal static class ImageHeaderReader
{
    public static bool TryReadImageSize(Stream stream, out int width, out int height)
    {
        long origin = stream.Position;
        try
        {
            return ImageHeader.TryMeasure(new ImageBytes((offset, buffer) =>
            {
                stream.Position = offset;
                return stream.ReadAtLeast(buffer, buffer.Length, false);
            }), stream.Length, out width, out height);
        }
        finally
        {
            // Puts the stream back at its starting position, even if measuring throws.
            stream.Position = origin;
        }
    }
}
