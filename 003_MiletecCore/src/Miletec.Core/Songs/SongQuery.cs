using System.Globalization;
using System.Text;
using Miletec.Core.Language;

namespace Miletec.Core.Songs;

/// <summary>
/// What the song library is asked for: every song, or the songs whose title, lyrics or author hold
/// each typed word as the start of a word - by its letters in <c>songs_search</c>, or by its
/// sounds in <c>songs_sounds</c>, so a Tanglish spelling meets the Tamil, Devanagari, Telugu or
/// Malayalam letters a song is written in.
/// </summary>
public sealed class SongQuery
{
    /// <summary>The most of what was typed that is read.</summary>
    public const int MaxQueryLength = 200;

    /// <summary>The most words, and the most sounds, a search asks for.</summary>
    public const int MaxWords = 8;

    /// <summary>The shortest sound a search asks for; a shorter one would find nearly every song.</summary>
    public const int MinSounds = 2;

    private SongQuery(IReadOnlyList<string> words, IReadOnlyList<string> sounds, bool isAll)
    {
        Words = words;
        Sounds = sounds;
        IsAll = isAll;
    }

    /// <summary>Every song, in title order.</summary>
    public static SongQuery All { get; } = new([], [], true);

    /// <summary>Whether this asks for every song.</summary>
    public bool IsAll { get; }

    /// <summary>The typed words, each once, for <c>songs_search</c>.</summary>
    public IReadOnlyList<string> Words { get; }

    /// <summary>
    /// The sounds of the typed words as <see cref="IndicSounds.ReduceForIndex"/> stores them, read
    /// through the Tanglish table, for <c>songs_sounds</c>. A trailing u is dropped from a longer one.
    /// </summary>
    public IReadOnlyList<string> Sounds { get; }

    /// <summary>
    /// The query for what was typed: <see cref="All"/> for nothing, otherwise its words and their
    /// sounds. Typing that holds no word asks for no song.
    /// </summary>
    public static SongQuery Parse(string? typed, TanglishTable tanglish)
    {
        ArgumentNullException.ThrowIfNull(tanglish);

        if (string.IsNullOrWhiteSpace(typed))
        {
            return All;
        }

        string clipped = typed.Length > MaxQueryLength ? typed[..MaxQueryLength] : typed;
        var words = new List<string>();
        var sounds = new List<string>();
        var run = new StringBuilder();

        foreach (char c in clipped + ' ')
        {
            if (char.IsLetterOrDigit(c) || c is '\u200C' or '\u200D'
                || char.GetUnicodeCategory(c) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark)
            {
                run.Append(c);
                continue;
            }

            if (run.Length == 0)
            {
                continue;
            }

            string word = run.ToString();
            run.Clear();

            if (words.Count < MaxWords && !words.Contains(word, StringComparer.OrdinalIgnoreCase))
            {
                words.Add(word);
            }

            foreach (string sound in IndicSounds.Reduce(tanglish.ToTamil(word)).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string kept = sound.Length > 3 && sound.EndsWith('u') ? sound[..^1] : sound;
                if (kept.Length >= MinSounds && sounds.Count < MaxWords && !sounds.Contains(kept))
                {
                    sounds.Add(kept);
                }
            }
        }

        return new SongQuery(words, sounds, false);
    }
}
