namespace Miletec.Core.Songs;

/// <summary>
/// Liste sayfalamasında keyset: son görülen başlık ve tekillik için Id.
/// </summary>
public readonly record struct SongCursor(string LastTitle, long LastId);
