using System;

namespace Miletec.Core.Language;

/// <summary>
/// Maps each character of the five script blocks to the role it plays and the sound class it
/// brings, and settles the position marks in those classes.
/// </summary>
internal static class IndicScripts
{
    private const char ZeroWidthJoiner = '\u200D';
    private const char ZeroWidthNonJoiner = '\u200C';
    /// <summary>
    /// These are upper-case marks that a consonant class may carry. Rewrite turns them into 'n' and
    /// 'r'.
    /// </summary>
    private const char NasalMark = 'N';
    private const char RhoticMark = 'R';

    /// <summary>The script whose Unicode block holds the character, or none.</summary>
    public static IndicScript Of(char code) => code switch
    {
        >= '\u0D00' and <= '\u0D7F' => IndicScript.Malayalam,
        >= '\u0900' and <= '\u097f' => IndicScript.Devanagari,
        >= '\u0B80' and <= '\u0BFF' => IndicScript.Tamil,
        >= '\u0C00' and <= '\u0C7F' => IndicScript.Telugu,
        >= '\u0C80' and <= '\u0CFF' => IndicScript.Kannada,
        _ => IndicScript.None,
    };

    /// <summary>
    /// The join and non-join controls, which carry no shape and so no sound. They belong to
    /// whatever run they interrupt and never begin one.
    /// </summary>
    public static bool Invisible(char code) => code is ZeroWidthNonJoiner or ZeroWidthJoiner;

    /// <summary>Whether the character is the zero-width joiner.</summary>
    public static bool IsJoiner(char code) => code == ZeroWidthJoiner;

    /// <summary>
    /// What one character does in the reduction, and the sound class it brings. The position of
    /// the character in its script's block decides it, with a few letters read differently by
    /// one script.
    /// </summary>
    public static (IndicRole Role, string Sound) Classify(char character, IndicScript script)
    {
        // This is the offset inside the script's block. For example, Devanagari U+0915 is 2325 -
        // 2304 = 21, the first consonant, so it reads ConsonantClasses[0]. BlockStart throws for
        // IndicScript.None, so only a character whose script is known may be passed.
        int code = character - BlockStart(script);

        (IndicRole, string)? specific = ScriptSpecific(code, script);

        // Per-script readings are checked first, so they override the shared layout. For example,
        // Tamil offset 2 becomes Silent instead of the anusvara, and Malayalam 59 and 60 become
        // viramas.
        if (specific is { } found) return found;

        // Offsets 21 to 57 are 37 values, matching the 37 entries of ConsonantClasses. Changing
        // either the range or the array without the other makes the index miss or throw. Any
        // offset not listed here, including Tamil 100 to 111, falls to Silent.
        return code switch
        {
            2 => (IndicRole.NasalSign, string.Empty),                                   // anusvara
            3 => (IndicRole.Visarga, SoundClasses.Velar),                                // visarga
            5 or 6 => (IndicRole.LetterWritesVowel, SoundClasses.VowelA),
            7 or 8 => (IndicRole.LetterWritesVowel, SoundClasses.VowelI),
            9 or 10 => (IndicRole.LetterWritesVowel, SoundClasses.VowelU),
            11 => (IndicRole.LetterWritesVowel, VocalicRFor(script)),
            12 => (IndicRole.LetterWritesVowel, SoundClasses.VocalicL),
            13 or 14 or 15 => (IndicRole.LetterWritesVowel, SoundClasses.VowelE),
            16 => (IndicRole.LetterWritesVowel, SoundClasses.VowelAi),
            >= 17 and <= 20 => (IndicRole.LetterWritesVowel, SoundClasses.VowelO),
            >= 21 and <= 57 => (IndicRole.LetterWithVowelA, ConsonantClasses[code - 21]),
            62 => (IndicRole.VowelSign, SoundClasses.VowelA),
            63 or 64 => (IndicRole.VowelSign, SoundClasses.VowelI),
            65 or 66 => (IndicRole.VowelSign, SoundClasses.VowelU),
            67 or 68 => (IndicRole.VowelSign, VocalicRFor(script)),
            69 or 70 or 71 => (IndicRole.VowelSign, SoundClasses.VowelE),
            72 => (IndicRole.VowelSign, SoundClasses.VowelAi),
            >= 73 and <= 76 => (IndicRole.VowelSign, SoundClasses.VowelO),
            77 => (IndicRole.Virama, string.Empty),                                      // virama
            96 => (IndicRole.LetterWritesVowel, VocalicRFor(script)),
            97 => (IndicRole.LetterWritesVowel, SoundClasses.VocalicL),
            98 or 99 => (IndicRole.VowelSign, SoundClasses.VocalicL),
            >= 100 and <= 111 when script is not IndicScript.Tamil => (IndicRole.Break, string.Empty),  // dandas and digits

            _ => (IndicRole.Silent, string.Empty),
        };
    }

    /// <summary>The letters one script reads differently from the shared layout.</summary>
    private static (IndicRole Role, string Sound)? ScriptSpecific(int code, IndicScript script) => (script, code) switch
    {
        (IndicScript.Tamil, 2) => (IndicRole.Silent, string.Empty),

        (IndicScript.Devanagari, 88 or 89 or 90) => (IndicRole.LetterWithVowelA, SoundClasses.Velar),
        (IndicScript.Devanagari, 91) => (IndicRole.LetterWithVowelA, SoundClasses.Palatal),
        (IndicScript.Devanagari, 92 or 93) => (IndicRole.LetterWithVowelA, SoundClasses.Coronal),
        (IndicScript.Devanagari, 94) => (IndicRole.LetterWithVowelA, SoundClasses.Labial),
        (IndicScript.Devanagari, 95) => (IndicRole.LetterWithVowelA, SoundClasses.Glide),

        (IndicScript.Telugu, 88 or 89) => (IndicRole.LetterWithVowelA, SoundClasses.Palatal),
        (IndicScript.Telugu, 90) => (IndicRole.LetterWithVowelA, SoundClasses.Rhotic),

        (IndicScript.Kannada, 94) => (IndicRole.LetterWithVowelA, SoundClasses.Lateral),

        (IndicScript.Malayalam, 58) => (IndicRole.LetterWithVowelA, SoundClasses.Coronal),
        (IndicScript.Malayalam, 59 or 60) => (IndicRole.Virama, string.Empty),             // the vertical and circular viramas
        (IndicScript.Malayalam, 78) => (IndicRole.DeadConsonant, SoundClasses.Rhotic),     // dot reph
        (IndicScript.Malayalam, 84) => (IndicRole.Chillu, SoundClasses.LabialNasal),
        (IndicScript.Malayalam, 85) => (IndicRole.Chillu, SoundClasses.Glide),
        (IndicScript.Malayalam, 86) => (IndicRole.Chillu, SoundClasses.Lateral),
        (IndicScript.Malayalam, 87) => (IndicRole.VowelSign, SoundClasses.VowelO),         // au length mark
        (IndicScript.Malayalam, 122 or 123) => (IndicRole.Chillu, SoundClasses.CoronalNasal),
        (IndicScript.Malayalam, 124) => (IndicRole.Chillu, SoundClasses.Rhotic),
        (IndicScript.Malayalam, 125 or 126) => (IndicRole.Chillu, SoundClasses.Lateral),
        (IndicScript.Malayalam, 127) => (IndicRole.Chillu, SoundClasses.Velar),

        _ => null
    };

    /// <summary>Settles the position marks a letter's consonants may carry into plain classes.</summary>
    public static string Rewrite(string letter, IndicScript script)
    {
        // Only a letter holding a mark is rewritten. Any other letter is returned as it came in.
        if (letter.IndexOf(NasalMark, StringComparison.Ordinal) < 0 && letter.IndexOf(RhoticMark, StringComparison.Ordinal) < 0) return letter;

        // This runs before the script folds, so they match on its result.
        string mapped = letter.Replace(SoundClasses.ClusterFrom, SoundClasses.ClusterTo, StringComparison.Ordinal);

        // Only Tamil and Malayalam fold. Each applies its first fold before its second.
        mapped = script switch
        {
            IndicScript.Tamil => mapped.Replace(SoundClasses.FirstFold, SoundClasses.TamilFirstFold, StringComparison.Ordinal).Replace(SoundClasses.SecondFold, SoundClasses.TamilSecondFold, StringComparison.Ordinal),
            IndicScript.Malayalam => mapped.Replace(SoundClasses.FirstFold, SoundClasses.Coronal, StringComparison.Ordinal).Replace(SoundClasses.SecondFold, SoundClasses.MalayalamSecondFold, StringComparison.Ordinal),
            _ => mapped,  // Devanagari, Telugu, Kannada: no language-specific rule
        };

        // The marks are lowered last, so the earlier replacements can still match on them. The
        // result then holds no 'N' or 'R'.
        return mapped.Replace(NasalMark, 'n').Replace(RhoticMark, 'r');
    }

    /// <summary>The class of the vocalic R, which Devanagari reads its own way.</summary>
    private static string VocalicRFor(IndicScript script) => script == IndicScript.Devanagari ? SoundClasses.DevanagariVocalicR : SoundClasses.VocalicR;

    /// <summary>The first code point of each script's block.</summary>
    private static int BlockStart(IndicScript script) => script switch
    {
        IndicScript.Devanagari => 2304,
        IndicScript.Tamil => 2944,
        IndicScript.Telugu => 3072,
        IndicScript.Kannada => 3200,
        IndicScript.Malayalam => 3328,
        _ => throw new ArgumentOutOfRangeException(nameof(script), "The script has no Unicode block."),
    };

    /// <summary>The classes of the consonant letters, in block order from the first of them.</summary>
    private static readonly string[] ConsonantClasses =
    {
        SoundClasses.Velar, SoundClasses.Velar, SoundClasses.Velar, SoundClasses.Velar, SoundClasses.VelarNasal,
        SoundClasses.Palatal, SoundClasses.Palatal, SoundClasses.Palatal, SoundClasses.Palatal, SoundClasses.CoronalNasal,
        SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.CoronalNasal,
        SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.Coronal, SoundClasses.CoronalNasal, SoundClasses.CoronalNasal,
        SoundClasses.Labial, SoundClasses.Labial, SoundClasses.Labial, SoundClasses.Labial, SoundClasses.LabialNasal,
        SoundClasses.Glide, SoundClasses.Rhotic, SoundClasses.HardRhotic, SoundClasses.Lateral, SoundClasses.Lateral, SoundClasses.Lateral, SoundClasses.LabioDental,
        SoundClasses.Palatal, SoundClasses.Palatal, SoundClasses.Palatal, SoundClasses.Velar
    };
}
