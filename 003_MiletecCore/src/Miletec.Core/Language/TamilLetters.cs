namespace Miletec.Core.Language;

/// <summary>
/// The few Tamil letters the machine needs by their names: the halant and the aytham, and
/// the vowels it picks between when it checks a rule and writes one to the machine.
/// </summary>
/// <remarks>Stateless and pure.</remarks>
public static class TamilLetters
{
    /// <summary>The pulli (்), which stops a consonant's inherent vowel.</summary>
    public const char Pulli = '்';

    /// <summary>The aytham (ஃ).</summary>
    public const char Aytham = 'ஃ';

    /// <summary>அ, the letter every independent vowel is spelled by, and the vowel of a written on its own.</summary>
    public const char A = 'அ';

    /// <summary>Every Tamil letter offered to pick from, vowels first.</summary>
    public static IReadOnlyList<string> Pickable { get; } =
    [
        "அ", "ஆ", "இ", "ஈ", "உ", "ஊ", "எ", "ஏ", "ஐ", "ஒ", "ஓ", "ஔ",
        "ஃ", "க", "ங", "ச", "ஞ", "ட", "ண", "த", "ந", "ன", "ப", "ம",
        "ய", "ர", "ற", "ல", "ள", "ழ", "வ", "ஜ", "ஶ", "ஷ", "ஸ", "ஹ",
    ];

    /// <summary>Whether <paramref name="letter"/> is a Tamil vowel.</summary>
    public static bool IsVowel(char letter)
    {
        // Only the twelve independent vowels count. A dependent vowel sign or the aytham gives
        // false.
        return VowelSigns.ContainsKey(letter);
    }

    /// <summary>Whether <paramref name="letter"/> is a Tamil consonant.</summary>
    public static bool IsConsonant(char letter)
    {
        // The aytham is neither consonant nor vowel here, though Pickable offers it.
        return Consonants.Contains(letter);
    }

    /// <summary>
    /// The dependent form of an independent <paramref name="vowel"/>, or <c>null</c> for அ,
    /// whose dependent form is no sign at all.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">When <paramref name="vowel"/> is not a vowel.</exception>
    public static char? SignOf(char vowel)
    {
        // A null sign for அ is still a hit, so only a letter missing from the table throws.
        if (!VowelSigns.TryGetValue(vowel, out char? sign))
        {
            throw new ArgumentOutOfRangeException(nameof(vowel), "The letter is not a vowel.");
        }

        // Null means nothing is added after the consonant.
        return sign;
    }

    /// <summary>Whether <paramref name="letter"/> is in the Tamil block at all.</summary>
    public static bool IsTamil(char letter)
    {
        // This is the whole block, so the pulli, vowel signs, digits and unassigned code points
        // all count.
        return letter is >= '\u0B80' and <= '\u0BFF';
    }

    // The independent vowels, each with the sign that joins a consonant in the same position.
    private static readonly Dictionary<char, char?> VowelSigns = new()
    {
        ['அ'] = null,
        ['ஆ'] = '\u0BBE',
        ['இ'] = '\u0BBF',
        ['ஈ'] = '\u0BC0',
        ['உ'] = '\u0BC1',
        ['ஊ'] = '\u0BC2',
        ['எ'] = '\u0BC6',
        ['ஏ'] = '\u0BC7',
        ['ஐ'] = '\u0BC8',
        ['ஒ'] = '\u0BCA',
        ['ஓ'] = '\u0BCB',
        ['ஔ'] = '\u0BCC',
    };

    /// <summary>
    /// Pickable, VowelSigns and Consonants are separate lists, and a letter added to one is not
    /// added to the others.
    /// </summary>
    private static readonly HashSet<char> Consonants =
    [
        'க', 'ங', 'ச', 'ஞ', 'ட', 'ண', 'த', 'ந', 'ன', 'ப', 'ம', 'ய', 'ர', 'ற', 'ல', 'ள', 'ழ', 'வ', 'ஜ', 'ஶ', 'ஷ', 'ஸ', 'ஹ',
    ];
}
