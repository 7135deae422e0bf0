using Miletec.Core.Primitives;

namespace Miletec.Core.MediaLibrary;

/// <summary>
/// One of the operator's named categories — the set of images, videos, or songs
/// they mean to show together.
/// </summary>
/// <param name="ItemCount">How many items it holds.</param>
public sealed record MediaCategory(long Id, string Name, int ItemCount);
