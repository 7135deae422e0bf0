/*
 * Tests that words in four Indic scripts, and typed Tanglish, reduce to one Latin sound key. They
 * also cover how TanglishTable builds, checks, writes and reads its rules, and how
 * BibleReference.Parse resolves typed references against a small Tamil book list. Tanglish text
 * goes through the table into Tamil script and then through IndicSounds, so typed and written
 * words can be compared by key.
 */
using Miletec.Core.Bible;
using Miletec.Core.Language;

namespace Miletec.Tests.Core;

/// <summary>The sound keys, the Tanglish table and Bible references read through them.</summary>
public sealed class LanguageTests
{
    /// <summary>
    /// Typed Latin text is spelled in Tamil by the default table and then reduced, so it yields the
    /// same key as the Tamil word itself.
    /// </summary>
    private static string Tanglish(string typed) => IndicSounds.Reduce(TanglishTable.Default.ToTamil(typed));

    [Theory]
    [InlineData("இயேசு")]       // Tamil
    [InlineData("यीशु")]         // Devanagari
    [InlineData("యేసు")]        // Telugu
    [InlineData("യേശു")]        // Malayalam
    public void One_word_in_each_script_and_in_Tanglish_has_one_key(string written)
    {
        // Reduce and ReduceForIndex must agree on a single word, whichever of the four scripts it
        // is written in.
        Assert.Equal("yisu", IndicSounds.Reduce(written));
        Assert.Equal("yisu", IndicSounds.ReduceForIndex(written));
        Assert.Equal("yisu", Tanglish("yesu"));
    }

    [Theory]
    [InlineData("நன்றி", "nandri", "nantri")]     // ன்ற said ndr
    [InlineData("வெற்றி", "vetri", "vitri")]      // ற்ற said tr
    [InlineData("எங்கள்", "engal", "ingal")]      // ங்க said as the nasal
    [InlineData("கர்த்தர்", "karthar", "kartar")]
    public void Tamil_clusters_meet_their_Tanglish_spelling(string tamil, string typed, string key)
    {
        Assert.Equal(key, IndicSounds.Reduce(tamil));
        Assert.Equal(key, Tanglish(typed));
    }

    [Fact]
    public void Keys_are_plain_lower_case_words_the_sound_table_can_store()
    {
        // Malayalam chillus, the anusvara and a Devanagari word whose spoken and spelled forms differ.
        string reading = IndicSounds.ReduceForIndex("അവൻ കർത്താവ് संगम कमल എന്റെ");

        // The pattern allows only lower-case ASCII words joined by single spaces, so no script
        // characters or punctuation reach the index.
        Assert.Matches("^[a-z]+( [a-z]+)*$", reading);
        Assert.Contains("avan", reading.Split(' '));
        Assert.Contains("inti", reading.Split(' '));
        // Latin words and digits carry no Indic sound, so they reduce to nothing.
        Assert.Equal(string.Empty, IndicSounds.Reduce("Amazing grace 123"));
    }

    [Fact]
    public void The_Tanglish_table_spells_typed_words_in_Tamil()
    {
        var table = TanglishTable.Default;

        Assert.Equal("யிசு", table.ToTamil("yesu"));
        Assert.Equal("றவி அரவி", table.ToTamil("ravi aravi"));    // ^r only at a word's start
        Assert.Equal("காறு", table.ToTamil("kaarru"));
        // Digits and punctuation pass through the table unchanged, and only the letters are
        // spelled in Tamil.
        Assert.Equal("கர்த்தர் 3:16", table.ToTamil("karththar 3:16"));
        Assert.Equal("ஐயா", table.ToTamil("aiyaa"));
        Assert.Equal("நாம்", table.ToTamil("naam"));
    }

    [Fact]
    public void A_table_is_checked_stored_and_read_back()
    {
        // The "^zz" rule applies only at the start of a word, like ^r in the default table.
        var table = TanglishTable.Create([("ka", "க"), ("^zz", "ழ"), ("e", "எ")]);

        Assert.True(table.IsSuccess);
        // "nj" matches no rule and produces no output, which leaves only the space before it.
        Assert.Equal("ழ்கெ ", table.Value.ToTamil("zzkae nj"));
        // The round trip is compared by written form: writing, reading back and writing again
        // gives the same text.
        Assert.Equal(table.Value.Write(), TanglishTable.Read(table.Value.Write()).Value.Write());

        // "k" and "K" count as the same typed key, so the table is refused as a repeat.
        Assert.Equal(TanglishTable.TypedRepeated, TanglishTable.Create([("k", "க"), ("K", "க")]).Error);
        Assert.Equal(TanglishTable.TypedInvalid, TanglishTable.CheckRule("kaaaa", "க").Error);
        Assert.Equal(TanglishTable.TamilInvalid, TanglishTable.CheckRule("k", "கா").Error);
        Assert.Equal(TanglishTable.StoredInvalid, TanglishTable.Read("k").Error);
        Assert.Equal(TanglishTable.NoRules, TanglishTable.Create([]).Error);
        // Builds 151 distinct two-letter keys: i % 26 picks the first letter and i / 26 picks the
        // second, so i = 27 gives "bb".
        Assert.Equal(TanglishTable.TooManyRules, TanglishTable.Create(Enumerable.Range(0, 151).Select(i => ($"{(char)('a' + (i % 26))}{(char)('a' + (i / 26))}", "க"))).Error);
    }

    /// <summary>
    /// Each entry gives a book number, its Tamil name and its chapter count; John is 43 with 21
    /// chapters.
    /// </summary>
    private static readonly BibleBook[] TamilBooks =
    [
        new(1, "ஆதியாகமம்", 50),
        new(19, "சங்கீதம்", 150),
        new(43, "யோவான்", 21),
        new(62, "1 யோவான்", 5),
    ];

    [Theory]
    [InlineData("John 3:16", 43, 3, 16)]
    [InlineData("joh 3", 43, 3, null)]
    [InlineData("1 John 2:1", 62, 2, 1)]
    [InlineData("1john 2", 62, 2, null)]
    [InlineData("Psalm 23", 19, 23, null)]
    [InlineData("யோவான் 3:16", 43, 3, 16)]
    [InlineData("yovan 3.16", 43, 3, 16)]
    [InlineData("1 yovan", 62, null, null)]
    public void A_reference_resolves_to_a_book_chapter_and_verse(string typed, int book, int? chapter, int? verse)
    {
        var reference = BibleReference.Parse(typed, TamilBooks);

        // On failure, the error text becomes the assertion message.
        Assert.True(reference.IsSuccess, reference.Error.ToString());
        Assert.Equal((book, chapter, verse), (reference.Value.Book.Number, reference.Value.Chapter, reference.Value.Verse));
    }

    [Fact]
    public void A_reference_that_cannot_be_read_says_why()
    {
        Assert.Equal(BibleErrors.ReferenceEmpty, BibleReference.Parse("  ", TamilBooks).Error);
        Assert.Equal(BibleErrors.ReferenceTooShort, BibleReference.Parse("Jo 3", TamilBooks).Error);
        Assert.Equal(BibleErrors.ReferenceUnreadable, BibleReference.Parse("John 3:16:2", TamilBooks).Error);
        Assert.Equal(BibleErrors.ReferenceUnreadable, BibleReference.Parse("John 1234", TamilBooks).Error);
        Assert.Equal(BibleErrors.BookNotFound, BibleReference.Parse("Qqqq 1", TamilBooks).Error);
        // John has 21 chapters in this list, so chapter 22 fails with an error that carries that
        // book.
        Assert.Equal(BibleErrors.NoSuchChapter(TamilBooks[2]), BibleReference.Parse("John 22", TamilBooks).Error);
        Assert.Equal(BibleErrors.VerseOutOfRange, BibleReference.Parse("John 3:0", TamilBooks).Error);
    }
}
