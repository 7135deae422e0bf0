/*
 * Writes a small SQLite Bible in the layout SqliteBibleLibrary reads and pins it by the SHA-256 of
 * the finished file. It then reads that Bible through BibleShelf: listing books, parsing a typed
 * reference, reading a chapter and running a Tanglish word search that lands on a Tamil verse. A
 * second test changes the file after it has been hashed, and points another library at the default
 * Tamil source under the temp root, where the test writes no file. Both of these report
 * Unavailable.
 */
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using Miletec.Core.Bible;
using Miletec.Core.Language;
using Miletec.Infrastructure.Bible;

namespace Miletec.Tests.Infrastructure;

public sealed class BibleLibraryTests
{
    /// <summary>
    /// Canon order: a book's position plus one is its number, so Genesis is 1 and John is 43.
    /// </summary>
    private const string Books =
        "Genesis,Exodus,Leviticus,Numbers,Deuteronomy,Joshua,Judges,Ruth,1 Samuel,2 Samuel,1 Kings,2 Kings,"
        + "1 Chronicles,2 Chronicles,Ezra,Nehemiah,Esther,Job,Psalms,Proverbs,Ecclesiastes,Song of Solomon,Isaiah,"
        + "Jeremiah,Lamentations,Ezekiel,Daniel,Hosea,Joel,Amos,Obadiah,Jonah,Micah,Nahum,Habakkuk,Zephaniah,Haggai,"
        + "Zechariah,Malachi,Matthew,Mark,Luke,John,Acts,Romans,1 Corinthians,2 Corinthians,Galatians,Ephesians,"
        + "Philippians,Colossians,1 Thessalonians,2 Thessalonians,1 Timothy,2 Timothy,Titus,Philemon,Hebrews,James,"
        + "1 Peter,2 Peter,1 John,2 John,3 John,Jude,Revelation";

    /// <summary>
    /// A Bible in the schema <see cref="SqliteBibleLibrary"/> reads: the 66 book names, and one row per verse in
    /// canon order. Each book has one verse but John, whose third chapter runs to verse 16.
    /// </summary>
    private static BibleSource Build(string folder)
    {
        // Pooling=False makes the connection really close when disposed, so the file is complete
        // and unlocked before it is read and hashed below.
        var path = Path.Combine(folder, "test-bible.db");
        using (var connection = new SqliteConnection($"Data Source={path};Pooling=False"))
        {
            connection.Open();
            // One transaction for all 83 inserts: 65 books with one verse each, plus 18 rows for
            // John.
            using var transaction = connection.BeginTransaction();
            using var command = connection.CreateCommand();
            command.CommandText = """
                CREATE TABLE configuration (booknames TEXT);
                CREATE TABLE words (wordId INTEGER PRIMARY KEY, bookNum INTEGER, chNum INTEGER, verseNum INTEGER, word TEXT);
                """;
            command.ExecuteNonQuery();
            command.CommandText = "INSERT INTO configuration VALUES (@names);";
            // Stored as one quoted, comma-separated string: 'Genesis', 'Exodus', … , 'Revelation'.
            command.Parameters.AddWithValue("@names", "'" + string.Join("', '", Books.Split(',')) + "'");
            command.ExecuteNonQuery();

            // One insert command serves every verse; the local Verse function rebinds its
            // parameters for each row.
            command.CommandText = "INSERT INTO words (bookNum, chNum, verseNum, word) VALUES (@book, @chapter, @verse, @word);";
            void Verse(int book, int chapter, int verse, string word)
            {
                // Clearing first drops the previous row's four bindings before the new ones are
                // added.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@book", book);
                command.Parameters.AddWithValue("@chapter", chapter);
                command.Parameters.AddWithValue("@verse", verse);
                command.Parameters.AddWithValue("@word", word);
                command.ExecuteNonQuery();
            }
            for (var book = 1; book <= 66; book++)
            {
                // Every book except John gets a single verse at 1:1.
                if (book != 43)
                {
                    Verse(book, 1, 1, "In the beginning was the word");
                    continue;
                }
                // John gets 1:1, 2:1 and a chapter 3 of sixteen verses. The last of these is in
                // Tamil and is the only text the word search can match.
                Verse(book, 1, 1, "In the beginning was the word");
                Verse(book, 2, 1, "On the third day there was a wedding");
                for (var verse = 1; verse <= 16; verse++)
                {
                    Verse(book, 3, verse, verse == 16 ? "தேவன் உலகத்தில் அன்புகூர்ந்தார்" : "Verse " + verse);
                }
            }
            // Commit must come before the connection is disposed, because disposing an uncommitted
            // transaction rolls the inserts back.
            transaction.Commit();
        }

        // The hash is upper-case hex of the whole file; the second test shows that a file no
        // longer matching it is refused.
        return new BibleSource(BibleTranslation.TamilBsi, path, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))));
    }

    [Fact]
    public async Task A_chapter_is_read_a_reference_found_and_a_word_searched()
    {
        using var library = new TempLibrary();
        using var bible = new SqliteBibleLibrary(Build(library.Root), TempLibrary.Log<SqliteBibleLibrary>());
        using var shelf = new BibleShelf([bible], library.Settings, TempLibrary.Log<BibleShelf>());

        var current = await shelf.GetCurrentAsync(CancellationToken.None);
        var books = (await current.ListBooksAsync(CancellationToken.None)).Value;
        // Parsing resolves the lower-case "john" against the listed book names and yields book 43.
        var reference = BibleReference.Parse("john 3:16", books).Value;
        Assert.Equal((43, 3, 16), (reference.Book.Number, reference.Chapter, reference.Verse));

        var chapter = (await current.ReadChapterAsync(43, 3, CancellationToken.None)).Value;
        Assert.Equal(16, chapter.Verses.Count);
        // The verse list is zero-based, so verse 16 sits at index 15.
        Assert.Equal("தேவன் உலகத்தில் அன்புகூர்ந்தார்", chapter.Verses[15].Text);
        // Chapter 4 has no rows, which is reported as NotFound rather than as an empty chapter.
        Assert.Equal(BibleErrors.NotFound.Code, (await current.ReadChapterAsync(43, 4, CancellationToken.None)).Error.Code);

        var search = new BibleWordSearch(shelf, TempLibrary.Log<BibleWordSearch>());
        // The Latin query is turned into Tamil with the default table and matches only John 3:16.
        var hits = (await search.GetAsync(CancellationToken.None)).Value.Find("ulagaththil anbu", TanglishTable.Default).Value;
        var hit = Assert.Single(hits.Hits);
        Assert.Equal((43, 3, 16), (hit.Book.Number, hit.Chapter, hit.Verse.Number));
        Assert.True(search.IsReady);
    }

    [Fact]
    public async Task A_bible_that_is_not_the_pinned_file_is_unavailable()
    {
        using var library = new TempLibrary();
        var pinned = Build(library.Root);
        // Appending bytes after hashing makes the file differ from its pin.
        await File.AppendAllTextAsync(pinned.Path, "changed");
        using var bible = new SqliteBibleLibrary(pinned, TempLibrary.Log<SqliteBibleLibrary>());
        using var missing = new SqliteBibleLibrary(BibleSources.TamilBsi(library.Root), TempLibrary.Log<SqliteBibleLibrary>());

        // The altered file and the absent one both fail with Unavailable, whether listing books or
        // reading a chapter.
        Assert.Equal(BibleErrors.Unavailable.Code, (await bible.ListBooksAsync(CancellationToken.None)).Error.Code);
        Assert.Equal(BibleErrors.Unavailable.Code, (await missing.ReadChapterAsync(1, 1, CancellationToken.None)).Error.Code);
    }
}
