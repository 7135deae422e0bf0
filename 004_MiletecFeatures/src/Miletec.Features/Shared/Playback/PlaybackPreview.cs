using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;

namespace Miletec.Features.Shared.Playback;

/// <summary>
/// The live video, shown small on the media screen. Frames are copied from the engine only
/// while a video is live.
/// </summary>
public sealed partial class PlaybackPreview : ObservableObject, IDisposable
{
    /// <summary>
    /// How often the small picture is renewed; the copy is only for looking at.
    /// </summary>
    private static readonly TimeSpan CopyEvery = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// The largest the small picture is ever made.
    /// </summary>
    public const int MaxWidth = 480;
    public const int MaxHeight = 270;

    private readonly IMediaEngine _engine;
    private readonly IMediaPlayback _playback;
    private readonly ILogger<PlaybackPreview> _logger;
    private readonly System.Windows.Threading.DispatcherTimer _copier;
    private ulong _seen;
    private readonly byte[] _buffer = new byte[MaxWidth * MaxHeight * 4];

    /// <summary>
    /// What the screen shows: a writable bitmap renewed on this screen's own thread.
    /// </summary>
    [ObservableProperty]
    public partial System.Windows.Media.Imaging.WriteableBitmap? Picture { get; set; }

    public PlaybackPreview(IMediaEngine engine, IMediaPlayback playback, ILogger<PlaybackPreview> logger)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _playback = playback ?? throw new ArgumentNullException(nameof(playback));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _copier = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Background)
        { Interval = CopyEvery };
        _copier.Tick += (_, _) => Copy();

        _playback.Changed += (_, _) => Follow();
    }

    /// <summary>
    /// One snapshot, into the bitmap. Nothing is done when the engine has no newer frame.
    /// </summary>
    public void Copy()
    {
        try
        {
            if (_engine.CopyPreview(_buffer, MaxWidth, MaxHeight, _seen) is not { } frame)
            {
                return;
            }

            _seen = frame.Number;

            var bitmap = Picture;
            if (bitmap is null || bitmap.PixelWidth != frame.Width || bitmap.PixelHeight != frame.Height)
            {
                bitmap = new System.Windows.Media.Imaging.WriteableBitmap(
                    frame.Width, frame.Height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
                Picture = bitmap;
            }

            bitmap.WritePixels(new System.Windows.Int32Rect(0, 0, frame.Width, frame.Height), _buffer, frame.Width * 4, 0);
        }
        catch (Exception exception)
        {
            PlaybackLog.PreviewFailed(_logger, exception);
        }
    }

    public void Dispose() => _copier.Stop();

    /// <summary>
    /// The small picture appears while a video is live and is gone with it; stopping the
    /// timer stops the copying.
    /// </summary>
    private void Follow()
    {
        if (_playback.Current is { Kind: MediaKind.Video })
        {
            // The seen count is reset where the item changes, because the engine knows nothing
            // of item ids and a new item's frames would otherwise never look new.
            _seen = 0;
            Picture = null;
            _copier.Start();
        }
        else
        {
            _copier.Stop();
            Picture = null;
        }
    }
}
