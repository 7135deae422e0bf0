using Miletec.Core.Primitives;

namespace Miletec.Core.MediaLibrary;

/// <summary>The media library's categories and files.</summary>
public interface IMediaLibrary
{
    Task<Result<IReadOnlyList<MediaCategory>>> ListCategoriesAsync(CancellationToken cancellationToken);

    Task<Result<long>> CreateCategoryAsync(string name, CancellationToken cancellationToken);

    Task<Result> RenameCategoryAsync(long id, string name, CancellationToken cancellationToken);

    /// <summary>Deletes a category; the file names its assets left behind.</summary>
    Task<Result<IReadOnlyList<string>>> DeleteCategoryAsync(long id, CancellationToken cancellationToken);

    Task<Result<IReadOnlyList<MediaAsset>>> ListAssetsAsync(long categoryId, CancellationToken cancellationToken);

    Task<Result<MediaAsset>> AddAssetAsync(long categoryId, StoredLibraryFile file, CancellationToken cancellationToken = default);

    /// <summary>Deletes an asset; the file name it left behind.</summary>
    Task<Result<string>> DeleteAssetAsync(long id, CancellationToken cancellationToken = default);

    Task<Result<IReadOnlyList<MediaAsset>>> SearchAsync(string query, CancellationToken cancellationToken);
}
