using Miletec.Core.Language;
using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>
/// Answers "in which verses is this word" for the whole Bible. Each verse
/// is indexed by the reduced-sound form of its text
/// (<see cref="IndicSounds"/>), so a Tanglish spelling meets the
/// translation's own letters, and the distinct sounds are kept in a sorted
/// list, so a word asked while the reader is still typing finds every
/// longer word it begins.
/// </summary>
public sealed class BibleWordIndex
{
    public const int MaxWords = 8;
    public const int MaxQueryLength = 64;

    /// <summary>
    /// How many verses a search brings back at most; the total count is
    /// reported beside them.
    /// </summary>
    public const int MaxHits = 200;

    /// <summary>
    /// The shortest word a search reads. <see cref="Find"/> asks for at
    /// least one word longer than this.
    /// </summary>
    public const int MinSounds = 2;

    /// <summary>
    /// The failure a search gets when it holds no word long enough to ask.
    /// </summary>
    public static readonly Error SearchTooShort = new(
        nameof(SearchTooShort),
        "A search needs at least two sounds.");

    private readonly BibleWordHit[] verses;
    private readonly string[] words;
    private readonly int[][] byWord;

    private BibleWordIndex(BibleWordHit[] verses, string[] words, int[][] byWord)
    {
        this.verses = verses;
        this.words = words;
        this.byWord = byWord;
    }

    /// <summary>How many verses this index holds.</summary>
    public int VerseCount => verses.Length;

    /// <summary>How many distinct sounds it holds.</summary>
    public int SoundCount => words.Length;

    /// <summary>
    /// Builds the index over the chapters in canon order: every verse is
    /// remembered once, and every distinct sound of its text points at it.
    /// </summary>
    public static BibleWordIndex Build(IEnumerable<BibleChapter> chapters)
    {
        ArgumentNullException.ThrowIfNull(chapters);

        var verses = new List<BibleWordHit>();
        var places = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        foreach (BibleChapter chapter in chapters)
        {
            foreach (BibleVerse verse in chapter.Verses)
            {
                int index = verses.Count;
                verses.Add(new BibleWordHit(chapter.Book, chapter.Number, verse));
                foreach (string word in IndicSounds.ReduceForIndex(verse.Text).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!places.TryGetValue(word, out List<int>? list))
                    {
                        list = new List<int>();
                        places[word] = list;
                    }

                    // Verses are numbered in the order they are added, so a repeat of a word in
                    // the same verse can only be the last entry. Each list stays ascending with no
                    // duplicates.
                    if (list.Count != 0 && list[^1] == index)
                    {
                        continue;
                    }

                    list.Add(index);
                }
            }
        }

        // FirstAtLeast's binary search compares in ordinal order, so this sort must be ordinal
        // too, or prefix lookups would miss words.
        string[] words = places.Keys.Order(StringComparer.Ordinal).ToArray();
        int[][] byWord = words.Select(w => places[w].ToArray()).ToArray();

        return new BibleWordIndex(verses.ToArray(), words, byWord);
    }

    /// <summary>
    /// Which verses hold every one of the given words, each as a prefix, in
    /// canon order — and how many verses altogether (the first
    /// <paramref name="max"/> of which come back).
    /// </summary>
    public Result<BibleWordResults> Find(string text, TanglishTable tanglish, int max = MaxHits)
    {
        ArgumentNullException.ThrowIfNull(tanglish);

        List<string> searched = Words(text, tanglish);
        // At least one word must be longer than MinSounds, which means three or more letters;
        // shorter words may still come along with it. Null or blank text also fails here.
        if (searched.Count == 0 || searched.Max(static w => w.Length) <= MinSounds)
        {
            return Result<BibleWordResults>.Failure(SearchTooShort);
        }

        // Only the returned list is capped; total still counts every match.
        int room = Math.Clamp(max, 1, MaxHits);
        // matched[v] is how many of the searched words verse v has met so far. A verse moves from
        // w to w+1 at most once per word, so several indexed words under one prefix cannot count
        // it twice. A verse that missed an earlier word never catches up.
        int[] matched = new int[verses.Length];
        for (int w = 0; w < searched.Count; w++)
        {
            (int start, int end) = PrefixRange(searched[w]);
            for (int i = start; i < end; i++)
            {
                foreach (int verse in byWord[i])
                {
                    if (matched[verse] == w)
                    {
                        matched[verse] = w + 1;
                    }
                }
            }
        }

        var hits = new List<BibleWordHit>();
        int total = 0;
        // Verse positions follow canon order, so hits come out in that order.
        for (int i = 0; i < matched.Length; i++)
        {
            if (matched[i] != searched.Count)
            {
                continue;
            }

            total++;
            if (hits.Count < room)
            {
                hits.Add(verses[i]);
            }
        }

        return Result<BibleWordResults>.Success(new BibleWordResults(hits, total));
    }

    /// <summary>
    /// The sounds, in reduced form, of the words typed, read through the
    /// Tanglish table — each once, in the order typed, at most
    /// <see cref="MaxWords"/>. A trailing "u" is dropped from a longer word.
    /// </summary>
    static List<string> Words(string text, TanglishTable tanglish)
    {
        var found = new List<string>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return found;
        }

        // Only the first MaxQueryLength characters are read. A word cut off there still works,
        // because each word is matched as a prefix.
        string clipped = text.Length > MaxQueryLength ? text[..MaxQueryLength] : text;
        var run = new System.Text.StringBuilder();
        // The added space ends the last word, so it is flushed like the others.
        foreach (char c in clipped + ' ')
        {
            // Joiners and combining marks stay inside a word, so vowel signs do not split it.
            bool inWord = char.IsLetter(c)
                || c is '\u200C' or '\u200D'
                || char.GetUnicodeCategory(c) is System.Globalization.UnicodeCategory.NonSpacingMark
                    or System.Globalization.UnicodeCategory.SpacingCombiningMark;
            if (inWord)
            {
                run.Append(c);
                continue;
            }

            if (run.Length == 0)
            {
                continue;
            }

            foreach (string sound in IndicSounds.Reduce(tanglish.ToTamil(run.ToString())).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string word = Strip(sound);
                if (word.Length >= MinSounds && found.Count < MaxWords && !found.Contains(word))
                {
                    found.Add(word);
                }
            }

            run.Clear();
        }

        return found;

        // A word of four or more letters that ends in "u" loses the "u", so length 4 becomes 3,
        // while a three-letter word keeps it. This runs before the MinSounds check.
        static string Strip(string s) => s.EndsWith("u", StringComparison.Ordinal) && s.Length > 3 ? s[..^1] : s;
    }

    // The run of indexed words that begin with the prefix.
    (int Start, int End) PrefixRange(string prefix)
    {
        // In ordinal order, every word that starts with this prefix sits in one run, beginning at
        // the first word not below it. On an empty index the range is (0, 0).
        int lo = FirstAtLeast(prefix);
        int hi = lo;
        while (hi < words.Length && words[hi].StartsWith(prefix, StringComparison.Ordinal))
        {
            hi++;
        }

        return (lo, hi);
    }

    int FirstAtLeast(string prefix)
    {
        int lo = 0, hi = words.Length;
        while (lo < hi)
        {
            int mid = lo + ((hi - lo) / 2);
            if (string.CompareOrdinal(words[mid], prefix) < 0)
            {
                lo = mid + 1;
            }
            else
            {
                hi = mid;
            }
        }

        return lo;
    }
}
