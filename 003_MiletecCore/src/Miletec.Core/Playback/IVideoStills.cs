namespace Miletec.Core.Playback;

/// <summary>Takes still pictures out of videos.</summary>
public interface IVideoStills
{
    Task<VideoStill?> TakeAsync(string path, TimeSpan at, int maxWidth, int maxHeight, CancellationToken cancellationToken);
}
