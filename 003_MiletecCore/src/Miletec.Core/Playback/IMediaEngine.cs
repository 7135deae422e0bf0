using Miletec.Core.Primitives;

namespace Miletec.Core.Playback;

/// <summary>The player that plays the clip on air.</summary>
public interface IMediaEngine
{
    /// <summary>Loads a clip; the generation its readings carry.</summary>
    Result<long> Open(string fullPath, PlaybackSettings settings);

    void Play();

    void Pause();

    void Close();

    void Seek(TimeSpan position);

    void SetVolume(double volume);

    void SetMuted(bool muted);

    void SetRepeat(RepeatMode repeat);

    void SetHeardInRoom(bool heard);

    PlayerReading Read();

    /// <summary>Copies the newest frame when it is newer than the one seen.</summary>
    PreviewFrame? CopyPreview(byte[] buffer, int maxWidth, int maxHeight, ulong seen);
}
