using Miletec.Core.Songs;

namespace Miletec.Core.Live;

/// <summary>The song slide on screen.</summary>
public interface ILiveOutput
{
    event EventHandler? Changed;

    /// <summary>The slide on screen, or null.</summary>
    LiveSlide? Current { get; }

    /// <summary>Which two lines of the slide the two-line widget shows.</summary>
    int LinePair { get; }

    /// <summary>The slides of the song on screen.</summary>
    IReadOnlyList<SongSlide> Deck { get; }

    bool Show(string sourceTitle, IReadOnlyList<SongSlide> slides, int number);

    bool Next();

    bool Previous();

    bool NextLines();

    bool PreviousLines();

    void Clear();
}
