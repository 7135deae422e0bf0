using System;
using System.Collections.Generic;
using Miletec.Core.Songs;

namespace Miletec.Core.Live;

/// <summary>A record, for the same reason as LiveContent: equal values compare equal, so an
/// unchanged slide never causes a republish.</summary>
public sealed record LiveSlide
{
    public LiveSlide(string SourceTitle, int Number, int Count, string Text, string NextText)
    {
        sourceTitle = SourceTitle;
        number = Number;
        count = Count;
        text = Text;
        nextText = NextText;
    }
    private readonly string sourceTitle;
    private readonly int number;
    private readonly int count;
    private readonly string text;
    private readonly string nextText;

    /// <summary>Title of the song or reading being shown, for the header and the operator's eyes.</summary>
    public string SourceTitle
    {
        get => sourceTitle;
        init => sourceTitle = value;
    }

    /// <summary>1-based position, so the operator counts slides the same way they name them in a plan.</summary>
    public int Number
    {
        get => number;
        init => number = value;
    }

    public int Count
    {
        get => count;
        init => count = value;
    }

    public string Text
    {
        get => text;
        init => text = value;
    }

    /// <summary>The slide after this one, empty at the end, so the operator can see what is coming.</summary>
    public string NextText
    {
        get => nextText;
        init => nextText = value;
    }

    /// <summary>Builds the live view of one slide of a source. Null when the position is out of
    /// range, so the caller clears the slide rather than showing a stale one.</summary>
    public static LiveSlide? From(string sourceTitle, IReadOnlyList<SongSlide> slides, int number)
    {
        ArgumentNullException.ThrowIfNull(slides);

        int index = number - 1;
        if (index < 0 || index >= slides.Count)
        {
            return null;
        }

        string next = index + 1 < slides.Count ? slides[index + 1].Text : string.Empty;

        return new LiveSlide(sourceTitle ?? string.Empty, number, slides.Count, slides[index].Text, next);
    }

    public void Deconstruct(out string SourceTitle, out int Number, out int Count, out string Text, out string NextText)
    {
        SourceTitle = this.SourceTitle;
        Number = this.Number;
        Count = this.Count;
        Text = this.Text;
        NextText = this.NextText;
    }
}
