using Miletec.Core.MediaLibrary;

namespace Miletec.Core.Playback;

/// <summary>
/// One reading's worth of what the output would send to a renderer, resolved to a path once rather than once per
/// consumer.
/// </summary>
public sealed record LiveMedia(long AssetId, string Name, MediaKind Kind, string? FileName, string? Path)
{
    /// <summary>
    /// Whether the item goes out at all; see <see cref="PlaybackRules"/>.
    /// </summary>
    public bool Plays => PlaybackRules.Plays(Kind);

    /// <summary>
    /// Whether the item shows a picture.
    /// </summary>
    public bool HasPicture => Kind is MediaKind.Image or MediaKind.Video;
}
