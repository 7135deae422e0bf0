using System.IO;
using System.Windows.Media.Imaging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Playback;
using Miletec.Core.Primitives;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// A poster for a library video: the saved poster when there is one,
/// otherwise a still taken from the video and saved beside it, so it is
/// not taken again.
/// </summary>
public sealed class VideoPosters(IPosterStore media, IVideoStills stills) : IVideoPosters
{
    private const int PosterSide = 480;

    // Taken a little past the start.
    private static readonly TimeSpan FrameAt = TimeSpan.FromMilliseconds(600);

    private readonly IPosterStore _media = media ?? throw new ArgumentNullException(nameof(media));
    private readonly IVideoStills _stills = stills ?? throw new ArgumentNullException(nameof(stills));

    public async Task<System.Windows.Media.ImageSource?> GetAsync(
        string fileName, CancellationToken cancellationToken)
    {
        if (_media.ResolvePath(MediaNames.PosterFor(fileName)) is { } saved)
            return await LoadAsync(saved).ConfigureAwait(true);

        if (_media.ResolvePath(fileName) is not { } source)
            return null;

        var still = await _stills.TakeAsync(source, FrameAt, PosterSide, PosterSide, cancellationToken)
            .ConfigureAwait(true);
        if (still is null || ToBitmap(still) is not { } frame)
            return null;

        // KEPT, so the next request does not take it again.
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(frame));

        using var buffer = new MemoryStream();
        encoder.Save(buffer);

        await _media.SavePosterAsync(fileName, buffer.ToArray(), cancellationToken).ConfigureAwait(true);
        return frame;
    }

    /// <summary>
    /// Turns a still into a frozen bitmap, or null when its size is out of
    /// range or its pixel buffer does not match that size.
    /// </summary>
    internal static BitmapSource? ToBitmap(VideoStill still)
    {
        ArgumentNullException.ThrowIfNull(still);

        // The bounds are checked before the buffer length is computed, so
        // the product cannot overflow.
        if (still.Width is < 1 or > PosterSide || still.Height is < 1 or > PosterSide
            || still.Pixels.Length != still.Width * still.Height * 4)
        {
            return null;
        }

        var frame = BitmapSource.Create(
            still.Width, still.Height, 96, 96,
            System.Windows.Media.PixelFormats.Bgr32, null, still.Pixels, still.Width * 4);

        // Frozen so it can be used from any thread.
        frame.Freeze();
        return frame;
    }

    // A saved poster, decoded within the poster's own box.
    internal static Task<BitmapSource?> LoadAsync(string path) => PictureDecoder.DecodeAsync(
        path, PosterSide, PosterSide, PosterSide, PosterSide * PosterSide);
}
