using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Miletec.Core.Language;

/// <summary>
/// Reduces text in the Devanagari, Tamil, Telugu, Kannada and Malayalam scripts to a reading of
/// sound classes, so a name can be sorted or searched by how it is said.
/// </summary>
/// <remarks>
/// Each run of one script is read letter by letter: a consonant carries the inherent vowel until a
/// vowel sign replaces it or a virama removes it, and consonants joined by a virama form one letter.
/// The anusvara takes the nasal that suits the letter after it. In Devanagari the inherent vowel is
/// dropped where it is not spoken, and a Malayalam letter that ends on a virama is read with a
/// closing vowel. Digits and punctuation end the run, except in Tamil, where they are passed over.
/// </remarks>
public static partial class IndicSounds
{
    /// <summary>The longest input that is read; anything past it is ignored.</summary>
    public const int MaxInputLength = 200_000;

    /// <summary>The spoken reading of the text; see the type remarks.</summary>
    public static string Reduce(string text) => Reduce(text, SoundForm.Spoken);

    /// <summary>The reading for one <see cref="SoundForm"/>; see the type remarks.</summary>
    public static string Reduce(string text, SoundForm form)
    {
        StringBuilder reading = new();

        Script(text, (run) => Append(reading, run.For(form)));

        return reading.ToString();
    }

    /// <summary>
    /// The reading a catalogue should find a name under. It is the spoken reading, followed for
    /// Devanagari by the spelled one wherever the two differ.
    /// </summary>
    public static string ReduceForIndex(string text)
    {
        StringBuilder reading = new();

        IndicSounds.Script(text, (run) =>
        {
            string spoken = run.For(SoundForm.Spoken);
            Append(reading, spoken);

            if (run.Script is IndicScript.Devanagari)
            {
                string spelled = run.For(SoundForm.Spelled);

                // The spelled reading is added only when it exists and differs, so an index holds
                // no duplicate.
                if (spelled is not null && spelled != spoken) Append(reading, spelled);
            }
        });

        return reading.ToString();
    }

    /// <summary>
    /// Separates the scripts, classes each one's letters and hands the caller each finished run
    /// of one script.
    /// </summary>
    private static void Script(string text, Action<SoundRun> sounded)
    {
        // Null or empty text gives no runs, so both reductions return an empty string.
        if (string.IsNullOrEmpty(text)) return;

        // One run is reused for the whole text. Finish clears it right after the callback, so a
        // callback must read the run during the call and not keep it.
        SoundRun run = new();

        string input = Composed(text);
        for (int unit = 0; unit < input.Length; unit++)
        {
            char code = input[unit];

            // A joiner only continues an open run and never ends one. Before any script text it
            // finds no script and is dropped.
            if (IndicScripts.Invisible(code) && run.Script != IndicScript.None)
            {
                run.Join(code);
                continue;
            }

            IndicScript script = IndicScripts.Of(code);

            // A change of script, or a character outside the five blocks, ends the current run
            // before the new character is read.
            if (script != run.Script && run.Script != IndicScript.None)
            {
                Finish(run, sounded);
            }

            if (script is IndicScript.None)
            {
                continue;
            }

            run.Script = script;

            (IndicRole role, string sound) = IndicScripts.Classify(code, script);

            switch (role)
            {
                case IndicRole.LetterWithVowelA: run.Letter(sound); break;
                case IndicRole.LetterWritesVowel: run.WritesVowel(sound); break;
                case IndicRole.VowelSign: run.Vowel(sound); break;
                case IndicRole.Virama: run.Virama(); break;
                case IndicRole.NasalSign: run.Nasal(); break;
                case IndicRole.Visarga or IndicRole.Chillu: run.Bare(sound); break;
                // This is read as a consonant followed by a virama, so it carries no vowel.
                case IndicRole.DeadConsonant:
                    run.Letter(sound);
                    run.Virama();
                    break;
                // The break ends the run but adds no sound of its own.
                case IndicRole.Break:
                    Finish(run, sounded);
                    break;
            }
        }

        // This hands on the last run, which no break or script change has closed.
        Finish(run, sounded);
    }

    private static void Finish(SoundRun run, Action<SoundRun> sounded)
    {
        if (run.Script == IndicScript.None) return;

        // The run is settled before the callback, so the callback always sees its final form.
        run.Settle();
        sounded(run);
        run.Clear();
    }

    /// <summary>The input cut to <see cref="MaxInputLength"/> and brought to canonical composition.</summary>
    static string Composed(string text)
    {
        string input = text.Length > MaxInputLength ? text[..MaxInputLength] : text;

        string normalized;

        // Normalisation throws ArgumentException on ill-formed UTF-16, such as a lone surrogate
        // the cut may leave.
        try
        {
            // Text that is already composed is kept without building a copy.
            normalized = input.IsNormalized(NormalizationForm.FormC) ? input : input.Normalize(NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            normalized = input;  // a sequence that cannot be normalised is read as it stands
        }

        return normalized;
    }

    private static void Append(StringBuilder builder, string letter)
    {
        string display = Folded(letter);

        // An empty reading adds nothing, not even a separator.
        if (display.Length == 0) return;

        if (builder.Length > 0)
        {
            builder.Append(' ');
        }

        builder.Append(display);
    }

    /// <summary>
    /// A reading as it is written out: one fold applied, repeated characters written once, and a
    /// leading <c>i</c> before <c>y</c> left out.
    /// </summary>
    private static string Folded(string letter)
    {
        // The fold runs before repeats are collapsed, so repeats it creates are collapsed too.
        string folded = letter.Replace(SoundClasses.DisplayFold, SoundClasses.VowelAi, StringComparison.Ordinal);

        StringBuilder sounded = new(folded.Length);

        foreach (char code in folded)
        {
            // Each stretch of one character is written once. For example, "kkaa" becomes "ka".
            if (sounded.Length == 0 || sounded[^1] != code) sounded.Append(code);
        }

        // This needs more than two characters. "iy" stays as it is, but "iya" becomes "ya".
        if (sounded.Length > 2 && sounded[0] == 'i' && sounded[1] == 'y') sounded.Remove(0, 1);

        return sounded.ToString();
    }
}
