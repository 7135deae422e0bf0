namespace Miletec.Core.Playback;

/// <summary>
/// How the player sounds and whether it repeats.
/// </summary>
/// <param name="Repeat">Whether and how playback repeats.</param>
/// <param name="Volume">The wanted loudness, kept while muted.</param>
/// <param name="IsMuted">Whether the sound is off.</param>
public sealed record PlaybackSettings(RepeatMode Repeat, double Volume, bool IsMuted);
