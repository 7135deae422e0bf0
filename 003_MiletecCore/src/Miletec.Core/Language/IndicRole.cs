namespace Miletec.Core.Language;

/// <summary>
/// What one character does in the reduction.
/// </summary>
public enum IndicRole
{
    /// <summary>Carries no sound and is passed over.</summary>
    Silent,
    /// <summary>A danda or a digit: ends the run being read.</summary>
    Break,
    /// <summary>A consonant letter, which carries the inherent vowel until something replaces it.</summary>
    LetterWithVowelA,
    /// <summary>A vowel written with a letter of its own.</summary>
    LetterWritesVowel,
    /// <summary>A vowel sign, which replaces the vowel of the letter before it.</summary>
    VowelSign,
    /// <summary>The virama: removes the vowel the letter would otherwise carry.</summary>
    Virama,
    /// <summary>The anusvara: a nasal whose class is decided by the letter after it.</summary>
    NasalSign,
    /// <summary>The visarga: a sound of its own with no vowel.</summary>
    Visarga,
    /// <summary>A consonant written without a vowel.</summary>
    Chillu,
    /// <summary>A consonant that always carries a virama.</summary>
    DeadConsonant,
}
