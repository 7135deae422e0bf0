namespace Miletec.Core.Bible;

/// <summary>
/// One verse — its number within the chapter and its plain text.
/// </summary>
public sealed record BibleVerse(int Number, string Text)
{
    public override string ToString() => Text;
}

/// <summary>
/// One verse matched by a word lookup — the book and chapter it comes
/// from, and the reference as the reader sees it elsewhere.
/// </summary>
public sealed record BibleWordHit(BibleBook Book, int Chapter, BibleVerse Verse)
{
    /// <summary>The reader's form of the reference, ready for the line.</summary>
    public string Reference => BibleText.Reference(Book.Name, Chapter, Verse.Number);

    public override string ToString() => Reference;
}

/// <summary>
/// The answer to a word search: the hits to show, in canon order, and
/// how many there were altogether — it can be more than the table
/// shows (<see cref="BibleWordIndex.MaxHits"/>).
/// </summary>
public sealed record BibleWordResults(IReadOnlyList<BibleWordHit> Hits, int Total)
{
    /// <summary>No hits at all.</summary>
    public static BibleWordResults None { get; } = new(Array.Empty<BibleWordHit>(), 0);
}
