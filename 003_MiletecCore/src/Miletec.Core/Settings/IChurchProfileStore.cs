/*
 * Declares the store for the church's brand pictures. Loading, importing and clearing are
 * asynchronous. Current, ResolvePath and SizeOf are read synchronously.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Settings;

/// <summary>The church's logo and thumbnail.</summary>
public interface IChurchProfileStore
{
    event EventHandler? Changed;

    ChurchProfile Current { get; }

    Task<ChurchProfile> LoadAsync(CancellationToken cancellationToken = default);

    Task<Result> ImportAsync(BrandAsset asset, string sourcePath, CancellationToken cancellationToken = default);

    Task<Result> ClearAsync(BrandAsset asset, CancellationToken cancellationToken = default);

    /// <summary>
    /// ResolvePath and SizeOf return null values that callers must handle.
    /// </summary>
    string? ResolvePath(BrandAsset asset);

    (int Width, int Height)? SizeOf(BrandAsset asset);
}
