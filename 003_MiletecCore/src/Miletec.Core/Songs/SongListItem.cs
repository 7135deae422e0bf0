namespace Miletec.Core.Songs;

/// <summary>
/// Şarkı listesindeki bir satır: kimlik ve başlık.
/// </summary>
public sealed record SongListItem(long Id, string Title)
{
    public override string ToString() => Title;
}
