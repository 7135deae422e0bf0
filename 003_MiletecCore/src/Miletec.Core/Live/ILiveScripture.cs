using Miletec.Core.Bible;

namespace Miletec.Core.Live;

/// <summary>The verse on screen.</summary>
public interface ILiveScripture
{
    event EventHandler? Changed;

    /// <summary>The verse on screen, or null.</summary>
    LiveVerse? Current { get; }

    /// <summary>The chapter it comes from.</summary>
    BibleChapter? Chapter { get; }

    bool Show(BibleChapter chapter, int verse);

    bool Next();

    bool Previous();

    void Clear();
}
