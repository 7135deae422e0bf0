using System.Windows.Media;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// Poster frames for the library's video thumbnails, keyed by file name.
/// </summary>
public interface IVideoPosters
{
    /// <summary>
    /// The poster frame for <paramref name="fileName"/>, or <c>null</c> when none is available.
    /// </summary>
    Task<ImageSource?> GetAsync(string fileName, CancellationToken cancellationToken);
}
