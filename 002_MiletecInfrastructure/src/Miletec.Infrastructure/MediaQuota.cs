using Miletec.Core.MediaLibrary;

namespace Miletec.Infrastructure;

/// <summary>A platform's quotas: how much of storage its media library may take.</summary>
internal sealed record MediaQuota(long Image, long Video, long Audio)
{
    /// <summary>A platform that configured nothing still has a library.</summary>
    public static MediaQuota Shipped { get; } = new(
        Image: MediaLibraryRules.MaxImageBytes,
        Video: MediaLibraryRules.MaxVideoBytes,
        Audio: MediaLibraryRules.MaxAudioBytes);

    /// <summary>What a kind may take; an unknown kind may take nothing.</summary>
    public long LimitFor(MediaKind kind) => kind switch
    {
        MediaKind.Image => Image,
        MediaKind.Video => Video,
        MediaKind.Audio => Audio,
        _ => 0,
    };
}
