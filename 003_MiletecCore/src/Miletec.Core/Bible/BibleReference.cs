using System.Globalization;
using System.Runtime;
using System.Text;
using Miletec.Core.Language;
using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>
/// A reader's query, already resolved to a stored book: "யோவான் 3:16", "John 1:1", "Jn 3".
/// Names resolve against the English book names and the caller's book list.
/// The chapter and verse are kept separate from the book: <c>Parse</c> either returns one of
/// these or a single failure.
/// </summary>
public sealed record BibleReference(BibleBook Book, int? Chapter, int? Verse)
{
    /// <summary>Longest query accepted.</summary>
    public const int MaxQueryLength = 64;

    /// <summary>Fewest letters a book name must show in the query.</summary>
    public const int MinBookLetters = 3;

    /// <summary>"John 3:16", "Mark 6", "Genesis".</summary>
    public string Display =>
        Chapter is { } chapter && Verse is { } verse
            ? BibleText.Reference(Book.Name, chapter, verse)
            : Chapter is { } chapterAlone
                ? string.Create(CultureInfo.InvariantCulture, $"{Book.Name} {chapterAlone}")
                : Book.Name;

    /// <summary>
    /// Resolves with the built-in Tanglish table; pass a table to the other overload to use the
    /// reader's own rules.
    /// </summary>
    public static Result<BibleReference> Parse(string? query, IReadOnlyList<BibleBook> books) =>
        Parse(query, books, TanglishTable.Default);

    /// <summary>
    /// Resolves the book name in English first, then as Tamil or Tanglish.
    /// </summary>
    public static Result<BibleReference> Parse(string? query, IReadOnlyList<BibleBook> books, TanglishTable tanglish)
    {
        ArgumentNullException.ThrowIfNull(books);
        ArgumentNullException.ThrowIfNull(tanglish);

        // A null or whitespace-only query becomes empty and fails as ReferenceEmpty.
        var text = query?.Trim() ?? string.Empty;
        if (text.Length == 0) return Result<BibleReference>.Failure(BibleErrors.ReferenceEmpty);

        // The limit applies after trimming, so surrounding spaces never count toward the 64.
        if (text.Length > MaxQueryLength) return Result<BibleReference>.Failure(BibleErrors.ReferenceUnreadable);

        var at = 0;
        int? book = null;

        // A number before the first letter is half of the address: "1 John 3:16".
        // Only 1–3 may lead — the Bible has at most three numbered books.
        if (text[0] is >= '1' and <= '3')
        {
            // Separators between the leading number and the name are skipped: "2 . Kings" gives
            // book 2 with the name starting at 'K'.
            var digit = 1;
            while (digit < text.Length && IsSeparator(text[digit]))
            {
                digit++;
            }

            // The number belongs to the name only when a letter follows.
            if (digit < text.Length && IsLetter(text[digit]))
            {
                // If no letter follows, book stays null and at stays 0, so "3:16" yields no name
                // letters and fails as ReferenceTooShort.
                book = text[0] - '0';
                at = digit;
            }
        }

        var name = new StringBuilder();
        var letters = 0;

        // The name runs up to the first digit; separators inside it drop out, so "song of songs"
        // becomes "songofsongs". Any other character fails the whole query.
        while (at < text.Length && !IsDigit(text[at]))
        {
            var character = text[at];

            if (IsLetter(character))
            {
                name.Append(char.ToLowerInvariant(character));
                letters++;
            }
            else if (!IsSeparator(character))
            {
                return Result<BibleReference>.Failure(BibleErrors.ReferenceUnreadable);
            }

            at++;
        }

        // Chapter then verse, at most three digits each; a third number is rejected.
        var first = -1;
        var second = -1;
        var numbers = 0;

        while (at < text.Length)
        {
            if (IsSeparator(text[at]))
            {
                at++;
                continue;
            }

            // A letter after the numbers ("John 3a") or a third number ("John 3:16:2") is
            // unreadable.
            if (!IsDigit(text[at]) || numbers == 2)
            {
                return Result<BibleReference>.Failure(BibleErrors.ReferenceUnreadable);
            }

            var start = at;
            var value = 0;

            while (at < text.Length && IsDigit(text[at]))
            {
                // A fourth digit is refused, so each number stays at most 999 and cannot overflow.
                if (at - start == 3) return Result<BibleReference>.Failure(BibleErrors.ReferenceUnreadable);

                value = (value * 10) + (text[at] - '0');
                at++;
            }

            if (numbers == 0) first = value;
            else second = value;
            numbers++;
        }

        // This is checked after the numbers, so "Jn 3x" reports unreadable rather than too short.
        // "1 Jn" has two letters and fails here.
        if (letters < MinBookLetters)
        {
            return Result<BibleReference>.Failure(BibleErrors.ReferenceTooShort);
        }

        // A query that names an English or listed book never reaches the Tanglish reading.
        var matched = Match(book, name.ToString(), books) ?? Match(book, name.ToString(), books, tanglish);
        if (matched is null) return Result<BibleReference>.Failure(BibleErrors.BookNotFound);

        int? chapter = numbers > 0 ? first : null;
        int? verse = numbers > 1 ? second : null;

        // The chapter is checked against the matched book; the verse only against the global
        // maximum, not that chapter's verses.
        if (chapter is { } number && (number < 1 || number > matched.ChapterCount))
        {
            return Result<BibleReference>.Failure(BibleErrors.NoSuchChapter(matched));
        }

        if (verse is { } spelled && (spelled < 1 || spelled > BibleText.MaxVersesPerChapter))
        {
            return Result<BibleReference>.Failure(BibleErrors.VerseOutOfRange);
        }

        return Result<BibleReference>.Success(new BibleReference(matched, chapter, verse));
    }

    /// <summary>
    /// Matches the name, with its leading number, against the English names and the reader's
    /// own list: exactly first, then as the start of a name.
    /// </summary>
    private static BibleBook? Match(int? book, string name, IReadOnlyList<BibleBook> books)
    {
        // The leading number is glued to the name, as Letters keeps digits: "1 John" stored
        // becomes "1john", matching query "1john".
        var query = book is { } number ? number.ToString(CultureInfo.InvariantCulture) + name : name;
        var own = books.Select(b => (b.Number, Letters(b.Name))).ToArray();

        bool Is(string entry) => string.Equals(entry, query, StringComparison.Ordinal);
        bool Starts(string entry) => entry.StartsWith(query, StringComparison.Ordinal);

        // Exact matches beat prefixes, and English names beat the caller's list at each step.
        var value = MatchEnglish(Is);
        if (value is 0) value = MatchOwn(own, Is);
        if (value is 0) value = MatchEnglish(Starts);
        if (value is 0) value = MatchOwn(own, Starts);

        // Without a number in front, the name may still begin a numbered book's name.
        if (value is 0 && book is null)
        {
            // "Cor" resolves to whichever numbered book whose name starts that way is found first.
            value = MatchEnglish(entry => Starts(WithoutLeadingDigit(entry)));
            if (value is 0) value = MatchOwn(own, entry => Starts(WithoutLeadingDigit(entry)));
        }

        // 0 is the tuple default FirstOrDefault gives on no match. A number the caller's list
        // lacks yields null.
        return value is not 0 ? books.FirstOrDefault(b => b.Number == value) : null;
    }

    /// <summary>
    /// Reads the name as Tanglish turned into Tamil and matches it against the reduced Tamil
    /// forms of the reader's books, among those carrying the same leading number.
    /// </summary>
    private static BibleBook? Match(int? book, string name, IReadOnlyList<BibleBook> books, TanglishTable tanglish)
    {
        var reduced = WithoutSpaces(IndicSounds.Reduce(tanglish.ToTamil(name)));
        // A reading of fewer than two sounds is too short to tell books apart.
        if (reduced.Length < 2) return null;

        var forms = books.SelectMany(b => TamilForms(b)).ToArray();
        // With no leading number, only forms without a number take part here; "1 யோவான்" cannot
        // match "யோவான்".
        var numbered = forms.Where(form => form.Number == book);

        var matched = Match(numbered, entry => entry == reduced)
            ?? Match(numbered, entry => entry.StartsWith(reduced, StringComparison.Ordinal));
        // With a number, no wider search; without one, any form that starts with the reading may
        // match.
        if (matched is not null || book is not null) return matched;

        return Match(forms, entry => entry.StartsWith(reduced, StringComparison.Ordinal));
    }

    /// <summary>
    /// A number in front of a stored name: "1 யோவான்" → 1. Only 1–3 count, and only when
    /// no second digit follows.
    /// </summary>
    private static int? LeadingBookNumber(string text)
    {
        var trimmed = text.TrimStart();
        // Needs a second character, so a lone "1" is no number.
        if (trimmed.Length <= 1 || trimmed[0] is not (>= '1' and <= '3'))
        {
            return null;
        }

        // "12..." is not a book number: only one digit counts.
        return !IsDigit(trimmed[1]) ? trimmed[0] - '0' : null;
    }

    private static int MatchEnglish(Func<string, bool> matches) =>
        BibleBookNames.English.FirstOrDefault(book => book.Item2.Select(Letters).Any(matches)).Item1;

    private static int MatchOwn((int Number, string Name)[] own, Func<string, bool> matches) =>
        own.FirstOrDefault(book => matches(book.Name)).Number;

    /// <summary>The first candidate whose non-empty name matches.</summary>
    internal static BibleBook? Match(IEnumerable<(BibleBook Book, int? Number, string Name)> candidates, Func<string, bool> matches)
    {
        // Empty names never match, even against a predicate that would accept them.
        var (book, _, _) = candidates.FirstOrDefault(candidate => candidate.Name.Length > 0 && matches(candidate.Name));
        return book;
    }

    /// <summary>
    /// Every reduced form of a book's Tamil name, spoken and spelled, each once, with the
    /// number in front of the name.
    /// </summary>
    private static IEnumerable<(BibleBook Book, int? Number, string Name)> TamilForms(BibleBook book) =>
        new[] { SoundForm.Spoken, SoundForm.Spelled }
            .Select(form => WithoutSpaces(IndicSounds.Reduce(book.Name, form)))
            .Distinct(StringComparer.Ordinal)
            .Select(name => (book, LeadingBookNumber(book.Name), name));

    private static string WithoutSpaces(string text) => text.Replace(" ", string.Empty, StringComparison.Ordinal);

    /// <summary>The letters and digits of a stored name, lower-cased.</summary>
    private static string Letters(string name)
    {
        var builder = new StringBuilder(name.Length);
        foreach (var character in name)
        {
            if (IsLetter(character) || IsDigit(character))
            {
                builder.Append(char.ToLowerInvariant(character));
            }
        }

        return builder.ToString();
    }

    private static string WithoutLeadingDigit(string name) =>
        name.Length <= 1 || !IsDigit(name[0]) ? name : name[1..];

    private static bool IsLetter(char character) =>
        char.IsLetter(character) ||
        char.GetUnicodeCategory(character) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark;

    /// <summary>
    /// ASCII digits only; other digits fail the name loop as unreadable.
    /// </summary>
    private static bool IsDigit(char character) => character is >= '0' and <= '9';

    private static bool IsSeparator(char character) => character is '.' or ':' or ';' or '-' or ',' or ' ' or '\t';
}
