using Miletec.Core.MediaLibrary;
using Miletec.Core.Primitives;

namespace Miletec.Core.Playback;

/// <summary>The media item on air and its transport.</summary>
public interface IMediaPlayback
{
    /// <summary>Raised when the item or its state changes.</summary>
    event EventHandler? Changed;

    /// <summary>Raised as the position moves.</summary>
    event EventHandler? Moved;

    LiveMedia? Current { get; }

    PlaybackStatus Status { get; }

    bool IsHeardInRoom { get; }

    Result Show(MediaAsset asset);

    void TogglePlay();

    void Seek(TimeSpan position);

    void SetVolume(double volume);

    void ToggleMute();

    void SetRepeat(RepeatMode repeat);

    void SetHeardInRoom(bool heard);

    void Clear();

    /// <summary>Takes the item off air when its file is among these.</summary>
    void Withdraw(IReadOnlyCollection<string> fileNames);
}
