namespace Miletec.Core.Songs;

/// <summary>Ekleme ve düzenleme formundan gelen veri.</summary>
public sealed record SongDraft(
    string Title,
    string Lyrics,
    string? Author,
    int? Tempo,
    string? Chord,
    string? Notes);
