using System.Collections.Immutable;

namespace Miletec.Core.Songs;

/// <summary>Sayfa + bir sonrası için imleç. <see cref="NextCursor"/> null ise son sayfa.</summary>
public sealed partial record SongPage(
    IReadOnlyList<SongListItem> Items,
    SongCursor? NextCursor)
{
    public static readonly SongPage Empty = new([], null);
}
