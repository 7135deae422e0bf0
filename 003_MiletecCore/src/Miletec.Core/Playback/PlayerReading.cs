namespace Miletec.Core.Playback;

/// <summary>
/// What a player reports of its own state, stamped with the generation it was delivered under.
/// </summary>
/// <param name="Generation">Whose reading this is; a stale one must be dropped.</param>
/// <param name="State">What the player thinks it is doing.</param>
/// <param name="Position">Where playback is.</param>
/// <param name="Duration">How long the loaded video runs. Zero when unknown.</param>
/// <param name="HasVideo">Whether the video track loaded at all.</param>
public readonly record struct PlayerReading(
    long Generation, PlaybackState State, TimeSpan Position, TimeSpan Duration, bool HasVideo)
{
    /// <summary>
    /// The reading of a player that has loaded nothing.
    /// </summary>
    public static PlayerReading Idle { get; } = new(0, PlaybackState.Idle, TimeSpan.Zero, TimeSpan.Zero, false);
}
