using System.Text;
using Miletec.Core.Primitives;

namespace Miletec.Core.Language;

/// <summary>
/// An editable copy of the Tamil-99 rules, kept by the machine and rewritable by the user.
/// </summary>
/// <remarks>
/// <para>
/// The value is immutable once built. Editing goes through <see cref="CheckRule"/>, which
/// vets a single pair, and <see cref="Create"/>, which vets the whole set.
/// </para>
/// </remarks>
public sealed class TanglishTable
{
    /// <summary>Written first in a typed side to make the rule apply only at the beginning of a word.</summary>
    public const char WordStart = '^';

    /// <summary>The most rules a table may hold.</summary>
    public const int MaxRules = 150;

    /// <summary>The most Latin letters a typed side spells.</summary>
    public const int MaxTypedLetters = 4;

    /// <summary>The most consonants a Tamil side may stack, counting the halants between them.</summary>
    public const int MaxConsonants = 3;

    /// <summary>The most letters one word may take through the machine, so that no typing outruns the clock.</summary>
    public const int MaxWordLength = 64;

    /// <summary>
    /// Word-start rules sit apart, so "^r" and "r" can spell different letters.
    /// </summary>
    private readonly Dictionary<string, string> anywhere;
    private readonly Dictionary<string, string> atWordStart;

    private TanglishTable(IReadOnlyList<TanglishRule> rules)
    {
        Rules = rules;
        anywhere = new(StringComparer.Ordinal);
        atWordStart = new(StringComparer.Ordinal);

        // Default is built here directly, without Create's checks.
        foreach (TanglishRule rule in rules)
        {
            (rule.AtWordStart ? atWordStart : anywhere)[rule.Letters] = rule.Tamil;
        }
    }

    /// <summary>The machine's built-in table.</summary>
    public static TanglishTable Default { get; } = new(
    [
        new("a", "அ"),
        new("aa", "ஆ"),
        new("i", "இ"),
        new("e", "இ"),
        new("ii", "ஈ"),
        new("ee", "ஈ"),
        new("u", "உ"),
        new("oo", "ஊ"),
        new("ai", "ஐ"),
        new("o", "ஒ"),
        new("au", "ஔ"),
        new("k", "க"),
        new("g", "க"),
        new("ng", "ங"),
        new("s", "ச"),
        new("c", "ச"),
        new("nj", "ஞ"),
        new("t", "ட"),
        new("d", "ட"),
        new("nh", "ந"),
        new("th", "த"),
        new("dh", "த"),
        new("n", "ந"),
        new("p", "ப"),
        new("b", "ப"),
        new("m", "ம"),
        new("y", "ய"),
        new("r", "ர"),
        new("rr", "ற"),
        new("l", "ல"),
        new("zh", "ழ"),
        new("v", "வ"),
        new("w", "வ"),
        new("^r", "ற"),
        new("^th", "த"),
        new("^ng", "ங"),
        new("^n", "ந"),
        new("^l", "ல"),
        new("^k", "க"),
        new("^ch", "ச"),
        new("^p", "ப"),
        new("^d", "ட"),
        new("^b", "ப"),
        new("^g", "க"),
    ]);

    /// <summary>Every rule, in the order the user wrote them.</summary>
    public IReadOnlyList<TanglishRule> Rules { get; }

    /// <summary>Why a single pair of sides could not stand as a rule.</summary>
    public static readonly Error TypedInvalid = new(
        "That side takes one to four letters of English: a to z for a letter of its own, or A for one to be typed capital.",
        "Type a side of one to four English letters.");

    /// <summary>Why a Tamil side could not be written as a rule.</summary>
    public static readonly Error TamilInvalid = new(
        "A Tamil side is written by its letters in sequence: vowels on their own, or consonants joined by the halant (்).",
        "Write a Tamil side as vowels on their own, or consonants joined by halants.");

    /// <summary>Why a typed side is already one of the rules.</summary>
    public static readonly Error TypedRepeated = new(
        "Another rule holds those letters.",
        "Type letters no other rule uses.");

    /// <summary>Why a table would hold more rules than the machine keeps.</summary>
    public static readonly Error TooManyRules = new(
        $"A table holds at most {MaxRules} rules.",
        $"Remove a rule before adding one; a table holds at most {MaxRules}.");

    /// <summary>Why a table would hold no rules at all.</summary>
    public static readonly Error NoRules = new(
        "A table holds at least one rule.",
        "Keep at least one rule in the table.");

    /// <summary>Why the stored form of a table cannot be read.</summary>
    public static readonly Error StoredInvalid = new(
        "A stored table holds at most 150 rules, each a typed side, an equals sign, and a Tamil side.",
        "Write the rules one per line, each as a typed side, an equals sign, and a Tamil side.");

    /// <summary>
    /// Vets a single pair of sides on their own, which is what an editor offers: a side that
    /// cannot stand as a rule is told so before any other row moves.
    /// </summary>
    /// <param name="typed">One to four English letters, with ^ to say a letter applies only at a word's beginning.</param>
    /// <param name="tamil">The Tamil letters away from a consonant, or the vowel left after one.</param>
    public static Result<TanglishRule> CheckRule(string typed, string tamil)
    {
        // Typed sides are lowered so they match the lowered slices StrongestMatch looks up.
        string letters = (typed ?? string.Empty).Trim().ToLowerInvariant();
        string value = (tamil ?? string.Empty).Trim();

        return TypedSide(letters)
            ? TamilSide(value)
                ? Result<TanglishRule>.Success(new TanglishRule(letters, value))
                : Result<TanglishRule>.Failure(TamilInvalid)
            : Result<TanglishRule>.Failure(TypedInvalid);
    }

    /// <summary>
    /// Builds a table from the rules as they were written, so that an edit which empties or
    /// breaks the table says so instead of leaving the keyboard dead.
    /// </summary>
    public static Result<TanglishTable> Create(IEnumerable<(string Typed, string Tamil)> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);

        var rules = new List<TanglishRule>();
        var typed = new HashSet<string>(StringComparer.Ordinal);

        foreach ((string letters, string tamil) in lines)
        {
            // Checked before adding, so the 151st line fails.
            if (rules.Count >= MaxRules)
            {
                return Result<TanglishTable>.Failure(TooManyRules);
            }

            Result<TanglishRule> rule = CheckRule(letters, tamil);

            if (rule.IsFailure)
            {
                return Result<TanglishTable>.Failure(rule.Error);
            }

            // Compared after trimming and lowering: "K" and "k" collide; "^k" and "k" do not.
            if (!typed.Add(rule.Value.Typed))
            {
                return Result<TanglishTable>.Failure(TypedRepeated);
            }

            rules.Add(rule.Value);
        }

        if (rules.Count == 0)
        {
            return Result<TanglishTable>.Failure(NoRules);
        }

        return Result<TanglishTable>.Success(new TanglishTable(rules));
    }

    /// <summary>
    /// The stored form, one rule per line as the side the user types, an equals sign, and
    /// the side it writes.
    /// </summary>
    public static Result<TanglishTable> Read(string? stored)
    {
        if (string.IsNullOrEmpty(stored))
        {
            return Result<TanglishTable>.Failure(StoredInvalid);
        }

        var lines = new List<(string, string)>();

        // Only '\n' splits; a '\r' left by CRLF is trimmed off the Tamil side by CheckRule. A
        // trailing newline leaves an empty last line, which fails the read.
        foreach (string line in stored.Split('\n'))
        {
            // Stops collecting long input early; Create still refuses more than MaxRules.
            if (lines.Count > MaxRules)
            {
                return Result<TanglishTable>.Failure(StoredInvalid);
            }

            int split = line.IndexOf('=', StringComparison.Ordinal);

            // No equals sign, or an empty typed side; the Tamil side is everything after the first
            // '='.
            if (split <= 0)
            {
                return Result<TanglishTable>.Failure(StoredInvalid);
            }

            lines.Add((line[..split], line[(split + 1)..]));
        }

        Result<TanglishTable> table = Create(lines);

        // Any rule error is reported as StoredInvalid, which names the stored format.
        return table.IsSuccess ? table : Result<TanglishTable>.Failure(StoredInvalid);
    }

    /// <summary>The stored form of the table; <see cref="Read"/> takes it back.</summary>
    public string Write()
    {
        // Typed keeps its '^', so Read restores word-start rules.
        return string.Join('\n', Rules.Select(rule => rule.Typed + '=' + rule.Tamil));
    }

    /// <summary>The Tamil letters for an English word of letters, punctuation, and Tamil already written.</summary>
    /// <remarks>
    /// An English letter that no rule spells is left out, and so is every English letter past
    /// the longest word the machine takes.
    /// </remarks>
    public string ToTamil(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        var output = new StringBuilder();
        int at = 0;
        int wordLetters = 0;
        bool fed = false;

        while (at < text.Length)
        {
            char letter = text[at];

            if (!char.IsAsciiLetter(letter))
            {
                // Anything else ends a pending consonant with its pulli and is copied through
                // unchanged.
                StandPulli(output, ref fed);
                output.Append(letter);
                // Letters of any script, Tamil included, continue the word; spaces, digits and
                // punctuation start a new one.
                wordLetters = char.IsLetter(letter) || TamilLetters.IsTamil(letter) ? wordLetters + 1 : 0;
                at++;

                continue;
            }

            // Past 64 letters in a word, English letters are dropped, not converted.
            if (wordLetters >= MaxWordLength)
            {
                at++;

                continue;
            }

            (string? tamil, int spoken) = StrongestMatch(text, at, wordLetters == 0);

            if (tamil is null)
            {
                // An English letter no rule spells is left out.
                at++;

                continue;
            }

            at += spoken;
            wordLetters += spoken;
            char first = tamil[0];

            // After a consonant, a vowel becomes its sign; a vowel without a sign adds nothing, so
            // "ka" gives "க". Elsewhere the vowel letter itself is written.
            if (TamilLetters.IsVowel(first))
            {
                if (fed)
                {
                    fed = false;
                    if (TamilLetters.SignOf(first) is { } sign)
                    {
                        output.Append(sign);
                    }
                }
                else
                {
                    output.Append(first);
                }
            }
            else if (first == TamilLetters.Aytham)
            {
                // The aytham stands alone: the consonant before it takes its pulli.
                StandPulli(output, ref fed);
                output.Append(first);
            }
            else
            {
                // Two consonants in a row: the first gets a pulli, so "kt" becomes "க்ட", then
                // "க்ட்" at the end.
                StandPulli(output, ref fed);
                output.Append(tamil);
                fed = true;
            }
        }

        // A consonant left at the end has no vowel and takes the pulli.
        StandPulli(output, ref fed);

        return output.ToString();
    }

    // The rule that spells the most of what was typed, with a rule for a word's beginning
    // tried first at each length.
    private (string? Tamil, int Spoken) StrongestMatch(string text, int at, bool wordStart)
    {
        // Longest first, up to four letters or what is left of the text.
        int longest = Math.Min(MaxTypedLetters, text.Length - at);

        for (int length = longest; length > 0; length--)
        {
            string letters = text.Substring(at, length).ToLowerInvariant();

            // A slice crossing a non-letter, as in "k.a", cannot be a rule.
            if (!HasOnlyLetters(letters))
            {
                continue;
            }

            // At one length a word-start rule wins, but a longer plain rule beats it: at a word's
            // start "rr" gives ற through "rr", not "^r".
            if (wordStart && atWordStart.TryGetValue(letters, out string? tamil))
            {
                return (tamil, length);
            }

            if (anywhere.TryGetValue(letters, out tamil))
            {
                return (tamil, length);
            }
        }

        // The caller advances one letter on no match; the length returned here is not read.
        return (null, 1);
    }

    private static void StandPulli(StringBuilder output, ref bool fed)
    {
        if (fed)
        {
            output.Append(TamilLetters.Pulli);
            fed = false;
        }
    }

    private static bool TypedSide(string value)
    {
        // A bare "^" leaves no letters and fails.
        string letters = value.StartsWith(WordStart) ? value[1..] : value;
        int count = letters.Length;

        return count is >= 1 and <= MaxTypedLetters && HasOnlyLetters(letters);
    }

    private static bool HasOnlyLetters(string value)
    {
        foreach (char letter in value)
        {
            // Only lowercase a–z pass; callers lower the text first.
            if (letter is < 'a' or > 'z')
            {
                return false;
            }
        }

        return true;
    }

    private static bool TamilSide(string value)
    {
        // A single vowel or the aytham stands alone.
        if (value.Length == 1 && (TamilLetters.IsVowel(value[0]) || value[0] == TamilLetters.Aytham))
        {
            return true;
        }

        int consonants = 0;

        for (int index = 0; index < value.Length; index++)
        {
            // Consonants on even positions, pullis between them: "க்ஷ" is length 3 with two
            // consonants.
            if (index % 2 == 0)
            {
                if (!TamilLetters.IsConsonant(value[index]))
                {
                    return false;
                }

                consonants++;
            }
            else if (value[index] != TamilLetters.Pulli)
            {
                return false;
            }
        }

        // Odd length means the side ends on a consonant; three consonants make at most five
        // characters.
        return consonants is >= 1 and <= MaxConsonants && value.Length % 2 == 1;
    }
}
