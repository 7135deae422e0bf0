namespace Miletec.Core.Songs;

public sealed partial record SongPage
{
    /// <summary>Whether another page follows this one.</summary>
    public bool HasMore => NextCursor is not null;
}
