namespace Miletec.Core.Songs;

/// <summary>One slide of a song: its number, from 1, and the lines it shows.</summary>
public sealed record SongSlide(int Number, string Text);
