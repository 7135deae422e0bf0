using System.IO;
using System.Windows.Media.Imaging;
using Miletec.Core.Settings;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// DECODES LOCAL PICTURES AT A FIXED SIZE — for tiles and thumbnails only.
/// The file is judged from its OWN header first, and the decode is cut
/// down to fit the requested box.
/// </summary>
public static class PictureDecoder
{
    /// <summary>What a library tile is allowed to be.</summary>
    public const int TileBox = 320;

    /// <summary>The same decode, run on a worker.</summary>
    public static Task<BitmapSource?> DecodeAsync(
        string path, int boxWidth, int boxHeight, int maxSide, long maxPixels,
        BitmapCreateOptions options = BitmapCreateOptions.None)
        => Task.Run(() => Decode(path, boxWidth, boxHeight, maxSide, maxPixels, options));

    public static BitmapSource? Decode(
        string path, int boxWidth, int boxHeight, int maxSide, long maxPixels,
        BitmapCreateOptions options = BitmapCreateOptions.None)
    {
        // Every decode checks the path first.
        if (!LocalFile.IsAllowed(path))
            return null;

        try
        {
            using var file = new FileStream(
                path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

            // A header that does not measure, or measures too large, is
            // never handed to the decoder.
            if (!ImageHeader.TryMeasure(
                    new ImageBytes((offset, destination) =>
                    {
                        file.Position = offset;
                        return file.ReadAtLeast(destination, destination.Length, false);
                    }),
                    file.Length, out var width, out var height)
                || ImageHeader.IsTooLarge(width, height, maxSide, maxPixels))
            {
                return null;
            }

            file.Position = 0;

            var source = new BitmapImage();
            source.BeginInit();
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.CreateOptions = options & ~BitmapCreateOptions.IgnoreImageCache;

            var (toWidth, toHeight) = FitInside(width, height, boxWidth, boxHeight);
            if (toWidth < width || toHeight < height)
            {
                source.DecodePixelWidth = toWidth;
                source.DecodePixelHeight = toHeight;
            }

            source.StreamSource = file;
            source.EndInit();
            source.Freeze();
            return source;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Scales to fit inside the box, never up, keeping the aspect ratio and
    /// never going below one pixel.
    /// </summary>
    public static (int Width, int Height) FitInside(int width, int height, int boxWidth, int boxHeight)
    {
        if (width <= 0 || height <= 0 || boxWidth <= 0 || boxHeight <= 0)
            return (0, 0);

        var ratio = Math.Min(1.0, Math.Min((double)boxWidth / width, (double)boxHeight / height));

        return (
            Math.Clamp((int)Math.Round(width * ratio), 1, Math.Min(width, boxWidth)),
            Math.Clamp((int)Math.Round(height * ratio), 1, Math.Min(height, boxHeight)));
    }
}
