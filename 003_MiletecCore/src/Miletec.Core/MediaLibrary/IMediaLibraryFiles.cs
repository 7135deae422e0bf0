using Miletec.Core.Backgrounds;
using Miletec.Core.Primitives;

namespace Miletec.Core.MediaLibrary;

/// <summary>Keeps the media library's files.</summary>
public interface IMediaLibraryFiles : IPosterStore
{
    /// <summary>Copies a picture, video or sound into the library.</summary>
    Task<Result<StoredLibraryFile>> ImportAsync(string path, IProgress<double>? progress, CancellationToken cancellationToken);

    /// <summary>Deletes a stored file.</summary>
    Task DeleteAsync(string? fileName, CancellationToken cancellationToken = default);
}
