namespace Miletec.Core.Songs;

/// <summary>Şarkı kitabına kaydedilmiş tam ilahi.</summary>
public sealed record Song(
    long Id,
    string Title,
    string Lyrics,
    string? Author,
    int? Tempo,
    string? Chord,
    string? Notes,
    DateTimeOffset CreatedUtc,
    DateTimeOffset UpdatedUtc);
