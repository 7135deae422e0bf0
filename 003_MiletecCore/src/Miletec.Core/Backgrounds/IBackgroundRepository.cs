using Miletec.Core.Primitives;

namespace Miletec.Core.Backgrounds;

/// <summary>The background categories and their items.</summary>
public interface IBackgroundRepository
{
    Task<Result<long>> CreateCategoryAsync(string name, CancellationToken cancellationToken);

    Task<Result> RenameCategoryAsync(long categoryId, string name, CancellationToken cancellationToken);

    /// <summary>Deletes a category; the file names its items left behind.</summary>
    Task<Result<IReadOnlyList<string>>> DeleteCategoryAsync(long categoryId, CancellationToken cancellationToken);

    Task<IReadOnlyList<BackgroundCategory>> ListCategoriesAsync(CancellationToken cancellationToken);

    Task<Result<long>> AddItemAsync(long categoryId, string name, BackgroundKind kind, string fileName, long sizeBytes, CancellationToken cancellationToken);

    /// <summary>Deletes an item; the file name it left behind.</summary>
    Task<Result<string>> DeleteItemAsync(long itemId, CancellationToken cancellationToken);

    Task<IReadOnlyList<BackgroundItem>> ListItemsAsync(long categoryId, CancellationToken cancellationToken);

    Task<BackgroundItem?> FindItemAsync(long itemId, CancellationToken cancellationToken);
}
