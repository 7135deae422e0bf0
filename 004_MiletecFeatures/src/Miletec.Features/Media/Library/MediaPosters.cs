using System.Windows.Media;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Features.Shared.Media;

namespace Miletec.Features.Media.Library;

/// <summary>Video posters — a thin view over the shared <see cref="VideoPosters"/>.</summary>
public sealed class MediaPosters
{
    private readonly VideoPosters _posters;

    public MediaPosters(IMediaLibraryFiles files, IVideoStills stills)
    {
        ArgumentNullException.ThrowIfNull(files);
        _posters = new VideoPosters(files, stills);
    }

    /// <summary>The poster for a file, as the shared posters give it.</summary>
    public Task<ImageSource?> GetAsync(string fileName, CancellationToken cancellationToken) =>
        _posters.GetAsync(fileName, cancellationToken);
}
