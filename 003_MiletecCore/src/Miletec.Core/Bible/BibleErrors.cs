using System.Globalization;
using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>
/// The <see cref="Error" />s for the Bible's failures.
/// </summary>
public static class BibleErrors
{
    /// <summary>The Bible could not be read.</summary>
    public static Error Unavailable { get; } = new(
        nameof(Unavailable),
        "The Bible is unavailable.");

    /// <summary>A translation that is not installed.</summary>
    public static Error TranslationUnknown { get; } = new(
        nameof(TranslationUnknown),
        "That translation is not installed.");

    /// <summary>The passage asked for does not exist.</summary>
    public static Error NotFound { get; } = new(
        nameof(NotFound),
        "No such passage.");

    /// <summary>A reference resolution was asked with nothing in it.</summary>
    public static Error ReferenceEmpty { get; } = new(
        nameof(ReferenceEmpty),
        "Name a book, a chapter, or a verse.");

    /// <summary>The reference is too short to name a book.</summary>
    public static Error ReferenceTooShort { get; } = new(
        nameof(ReferenceTooShort),
        "Type a book name, then a chapter.");

    /// <summary>
    /// The reference holds nothing the resolver can read as a book or a
    /// number.
    /// </summary>
    public static Error ReferenceUnreadable { get; } = new(
        nameof(ReferenceUnreadable),
        "Type a book and a chapter, e.g. John 3.");

    /// <summary>The resolver found no book by the name it was given.</summary>
    public static Error BookNotFound { get; } = new(
        nameof(BookNotFound),
        "No such book.");

    /// <summary>The chapter asked for is not one this book has.</summary>
    public static Error NoSuchChapter(BibleBook book)
    {
        // Throws on a null book, since both the message and Arguments read from it.
        ArgumentNullException.ThrowIfNull(book);

        // One and many get their own English wording. A count of 1 gives "has 1 chapter." and 21
        // gives "has 21 chapters.". The number is written in the invariant culture, and Arguments
        // carries the name and the count apart from the text.
        return new(
            nameof(NoSuchChapter),
            book.ChapterCount == 1
                ? string.Create(CultureInfo.InvariantCulture, $"{book.Name} has 1 chapter.")
                : string.Create(CultureInfo.InvariantCulture, $"{book.Name} has {book.ChapterCount} chapters."))
        {
            Arguments = [book.Name, book.ChapterCount],
        };
    }

    /// <summary>The verse asked for is not in this chapter.</summary>
    public static Error NoSuchVerse(BibleChapter chapter)
    {
        ArgumentNullException.ThrowIfNull(chapter);

        // Follows the same wording rule as NoSuchChapter, counting the chapter's Verses, so a
        // chapter with no verses reads "has 0 verses.".
        return new(
            nameof(NoSuchVerse),
            chapter.Verses.Count == 1
                ? string.Create(CultureInfo.InvariantCulture, $"{chapter.Title} has 1 verse.")
                : string.Create(CultureInfo.InvariantCulture, $"{chapter.Title} has {chapter.Verses.Count} verses."))
        {
            Arguments = [chapter.Title, chapter.Verses.Count],
        };
    }

    /// <summary>A verse number outside its chapter.</summary>
    public static Error VerseOutOfRange { get; } = new(
        nameof(VerseOutOfRange),
        "No such verse.");
}
