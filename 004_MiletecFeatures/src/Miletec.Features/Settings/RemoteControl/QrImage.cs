using System.Windows.Media;
using System.Windows.Media.Imaging;
using Miletec.Core.Remote;

namespace Miletec.Features.Settings.RemoteControl;

/// <summary>
/// Draws the address a phone opens as a QR code: Core's <see cref="QrCode"/> symbol, one
/// square of pixels per module, inside the four-module quiet zone a scanner needs.
/// </summary>
public static class QrImage
{
    private const int QuietZone = 4;
    private const int PixelsPerModule = 8;

    /// <summary>The picture of <paramref name="url"/>, or <c>null</c> when it can't be encoded.</summary>
    public static BitmapSource? Render(string? url)
    {
        if (string.IsNullOrEmpty(url) || QrCode.Encode(url) is not { } symbol)
        {
            return null;
        }

        var side = (symbol.Size + (2 * QuietZone)) * PixelsPerModule;
        var pixels = new byte[side * side];
        for (var y = 0; y < side; y++)
        {
            var row = (y / PixelsPerModule) - QuietZone;
            for (var x = 0; x < side; x++)
            {
                var column = (x / PixelsPerModule) - QuietZone;
                var dark = row >= 0 && row < symbol.Size && column >= 0 && column < symbol.Size
                    && symbol.IsDark(row, column);
                pixels[(y * side) + x] = dark ? (byte)0 : (byte)255;
            }
        }

        var image = BitmapSource.Create(side, side, 96, 96, PixelFormats.Gray8, null, pixels, side);
        image.Freeze();
        return image;
    }
}
