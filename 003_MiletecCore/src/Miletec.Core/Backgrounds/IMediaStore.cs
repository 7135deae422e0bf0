using Miletec.Core.Primitives;

namespace Miletec.Core.Backgrounds;

/// <summary>Keeps the background files.</summary>
public interface IMediaStore : IPosterStore
{
    /// <summary>Copies a picture or video into the store.</summary>
    Task<Result<StoredMedia>> ImportAsync(string sourcePath, IProgress<double>? progress, CancellationToken cancellationToken);

    /// <summary>Deletes a stored file.</summary>
    Task DeleteAsync(string? fileName, CancellationToken cancellationToken);
}
