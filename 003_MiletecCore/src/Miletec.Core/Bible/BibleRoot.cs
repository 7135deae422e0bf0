/*
 * Models Bible books and chapters as immutable records, and supplies a fixed English table that
 * maps book numbers 1 to 66 to their names. A chapter's title is built from its book's Name plus
 * the chapter number. The globalization import is used for that title formatting.
 */
using System.Globalization;

namespace Miletec.Core.Bible;

public sealed record BibleBook(int Number, string Name, int ChapterCount)
{
    /// <summary>
    /// Returns just the name, so string conversion of a book yields, for example, Genesis instead
    /// of the record's generated listing of all three members.
    /// </summary>
    public override string ToString() => Name;
}

public static class BibleBookNames
{
    /// <summary>
    /// Entries run in order, with each Number equal to its position plus one, and each list's first
    /// alias is the full book name. Three books (19, 22 and 66) add a second, shorter form such as
    /// Psalm or Rev.
    /// </summary>
    public static IReadOnlyList<(int Number, IReadOnlyList<string> Aliases)> English { get; } =
    [
        (1, ["Genesis"]),
        (2, ["Exodus"]),
        (3, ["Leviticus"]),
        (4, ["Numbers"]),
        (5, ["Deuteronomy"]),
        (6, ["Joshua"]),
        (7, ["Judges"]),
        (8, ["Ruth"]),
        (9, ["1 Samuel"]),
        (10, ["2 Samuel"]),
        (11, ["1 Kings"]),
        (12, ["2 Kings"]),
        (13, ["1 Chronicles"]),
        (14, ["2 Chronicles"]),
        (15, ["Ezra"]),
        (16, ["Nehemiah"]),
        (17, ["Esther"]),
        (18, ["Job"]),
        (19, ["Psalms", "Psalm"]),
        (20, ["Proverbs"]),
        (21, ["Ecclesiastes"]),
        (22, ["Song of Solomon", "Song"]),
        (23, ["Isaiah"]),
        (24, ["Jeremiah"]),
        (25, ["Lamentations"]),
        (26, ["Ezekiel"]),
        (27, ["Daniel"]),
        (28, ["Hosea"]),
        (29, ["Joel"]),
        (30, ["Amos"]),
        (31, ["Obadiah"]),
        (32, ["Jonah"]),
        (33, ["Micah"]),
        (34, ["Nahum"]),
        (35, ["Habakkuk"]),
        (36, ["Zephaniah"]),
        (37, ["Haggai"]),
        (38, ["Zechariah"]),
        (39, ["Malachi"]),
        (40, ["Matthew"]),
        (41, ["Mark"]),
        (42, ["Luke"]),
        (43, ["John"]),
        (44, ["Acts"]),
        (45, ["Romans"]),
        (46, ["1 Corinthians"]),
        (47, ["2 Corinthians"]),
        (48, ["Galatians"]),
        (49, ["Ephesians"]),
        (50, ["Philippians"]),
        (51, ["Colossians"]),
        (52, ["1 Thessalonians"]),
        (53, ["2 Thessalonians"]),
        (54, ["1 Timothy"]),
        (55, ["2 Timothy"]),
        (56, ["Titus"]),
        (57, ["Philemon"]),
        (58, ["Hebrews"]),
        (59, ["James"]),
        (60, ["1 Peter"]),
        (61, ["2 Peter"]),
        (62, ["1 John"]),
        (63, ["2 John"]),
        (64, ["3 John"]),
        (65, ["Jude"]),
        (66, ["Revelation", "Rev"])
    ];
}

public sealed record BibleChapter(BibleBook Book, int Number, IReadOnlyList<BibleVerse> Verses)
{
    /// <summary>
    /// Invariant culture keeps the number's formatting independent of the current culture; for a
    /// book named Psalms and Number 23, the title is "Psalms 23".
    /// </summary>
    public string Title => string.Format(CultureInfo.InvariantCulture, "{0} {1}", Book.Name, Number);
}
