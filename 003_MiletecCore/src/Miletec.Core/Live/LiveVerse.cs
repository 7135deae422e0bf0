using System;
using Miletec.Core.Bible;

namespace Miletec.Core.Live;

/// <summary>A record, as the sibling live records, so the presenter republishes only on a
/// true change.</summary>
public sealed record LiveVerse
{
    public LiveVerse(int Book, string BookName, int Chapter, int Number, int Count, string Text, int NextNumber, string NextText)
    {
        book = Book;
        bookName = BookName;
        chapter = Chapter;
        number = Number;
        count = Count;
        text = Text;
        nextNumber = NextNumber;
        nextText = NextText;
    }
    private readonly int book;
    private readonly string bookName;
    private readonly int chapter;
    private readonly int number;
    private readonly int count;
    private readonly string text;
    private readonly int nextNumber;
    private readonly string nextText;

    public int Book
    {
        get => book;
        init => book = value;
    }

    /// <summary>Name of the book, so the recorded reference does not need the canon on hand.</summary>
    public string BookName
    {
        get => bookName;
        init => bookName = value;
    }

    public int Chapter
    {
        get => chapter;
        init => chapter = value;
    }

    /// <summary>One-based, as printed.</summary>
    public int Number
    {
        get => number;
        init => number = value;
    }

    /// <summary>How many verses the chapter has, so the operator can count their way through it.</summary>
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

    /// <summary>The verse after this one, zero at the end of the chapter.</summary>
    public int NextNumber
    {
        get => nextNumber;
        init => nextNumber = value;
    }

    /// <summary>Empty at the end of the chapter, so the operator can tell there is nothing coming.</summary>
    public string NextText
    {
        get => nextText;
        init => nextText = value;
    }

    /// <summary>The reference of this verse alone.</summary>
    public string Reference => BibleText.Reference(BookName, Chapter, Number);

    /// <summary>A verse has a neighbour only when it has both a number and text.</summary>
    private bool HasNext => NextNumber > 0 && NextText.Length > 0;

    /// <summary>The verse as it is drawn, with its own number.</summary>
    public string Display => BibleText.Numbered(Number, Text);

    /// <summary>The verse after this one, numbered the same way, or empty when there is none.</summary>
    public string NextDisplay => HasNext ? BibleText.Numbered(NextNumber, NextText) : string.Empty;

    /// <summary>The reference the audience needs for what is currently on screen, rather than
    /// for however much of the chapter is loaded. Naming two verses when only one is showing
    /// put a false reference on screen.</summary>
    public string ReferenceFor(bool showsCurrent, bool showsNext)
    {
        if (showsCurrent)
        {
            return showsNext && HasNext
                ? BibleText.Reference(BookName, Chapter, Number, NextNumber)
                : Reference;
        }

        if (showsNext)
        {
            return HasNext
                ? BibleText.Reference(BookName, Chapter, NextNumber)
                : string.Empty;
        }

        return Reference;
    }

    /// <summary>Null when the number is not in the chapter, so the caller knows the verse is
    /// out of range rather than silently being shown an adjacent one.</summary>
    public static LiveVerse? From(BibleChapter chapter, int number)
    {
        System.ArgumentNullException.ThrowIfNull(chapter);

        System.Collections.Generic.IReadOnlyList<BibleVerse> verses = chapter.Verses;

        int index = -1;
        for (int i = 0; i < verses.Count; i++)
        {
            if (verses[i].Number == number)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
        {
            return null;
        }

        BibleVerse? next = index + 1 < verses.Count ? verses[index + 1] : null;

        return new LiveVerse(chapter.Book.Number, chapter.Book.Name, chapter.Number, number, verses.Count, verses[index].Text, next?.Number ?? 0, next?.Text ?? string.Empty);
    }

    public void Deconstruct(out int Book, out string BookName, out int Chapter, out int Number, out int Count, out string Text, out int NextNumber, out string NextText)
    {
        Book = this.Book;
        BookName = this.BookName;
        Chapter = this.Chapter;
        Number = this.Number;
        Count = this.Count;
        Text = this.Text;
        NextNumber = this.NextNumber;
        NextText = this.NextText;
    }
}
