using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Miletec.Core.Language;

public static partial class IndicSounds
{
    /// <summary>One sounded letter: its consonant classes, how many consonants it joins, its vowel,
    /// whether that vowel is the inherent one, and whether it is the anusvara.</summary>
    private readonly record struct SoundLetter(string Consonants, int Count, string Vowel, bool Inherent, bool Nasal);

    /// <summary>One script's pending reading, in writing order.</summary>
    private sealed class SoundRun
    {
        /// <summary>
        /// Closed letters in writing order; the StringBuilder holds the consonants of the letter
        /// still being built.
        /// </summary>
        private readonly List<SoundLetter> letters = [];
        private readonly StringBuilder consonants = new();
        private int consonantCount;
        private bool hasLetter;
        private bool hasVirama;
        private bool joined;
        public IndicScript Script { get; set; }

        /// <summary>A consonant joins the letter being built after a virama; otherwise the letter before it is closed first.</summary>
        public void Letter(string consonant)
        {
            // A consonant after a complete letter closes that letter with the inherent vowel
            // first.
            if (hasLetter && !hasVirama) Close();

            consonants.Append(consonant);
            consonantCount++;
            hasLetter = true;
            hasVirama = false;
            joined = false;
        }

        /// <summary>The virama takes the vowel off the letter before it, so a consonant after it joins that letter.</summary>
        public void Virama()
        {
            // A virama with no letter pending is ignored.
            if (hasLetter) hasVirama = true;
        }

        /// <summary>A joiner after a virama keeps the virama as it is written.</summary>
        public void Join(char code)
        {
            // A joiner counts only right after a virama.
            if (hasVirama && IndicScripts.IsJoiner(code)) joined = true;
        }

        /// <summary>A vowel sign closes the last letter: its vowel replaces the one it would have taken.</summary>
        public void Vowel(string vowel)
        {
            // A vowel sign with no letter pending, or after a virama, is dropped.
            if (hasLetter && !hasVirama) Closed(vowel, false);
        }

        /// <summary>A vowel the script writes with a letter of its own.</summary>
        public void WritesVowel(string vowel)
        {
            Close();
            letters.Add(new SoundLetter(string.Empty, 0, vowel, false, false));
        }

        /// <summary>The anusvara, whose nasal is settled when the reading is read out.</summary>
        public void Nasal()
        {
            Close();
            letters.Add(new SoundLetter(string.Empty, 0, string.Empty, false, true));
        }

        /// <summary>A sound that stands with no vowel of its own.</summary>
        public void Bare(string consonant)
        {
            Close();
            letters.Add(new SoundLetter(consonant, 1, string.Empty, false, false));
        }

        /// <summary>Closes the last letter. A Malayalam letter ending on a virama no joiner follows takes the closing vowel.</summary>
        public void Settle()
        {
            // Only here does a final Malayalam virama become the vowel u; every other script and a
            // joined virama close bare.
            if (hasLetter && hasVirama && !joined && Script == IndicScript.Malayalam)
            {
                hasVirama = false;
                Closed(SoundClasses.VowelU, false);

                return;
            }

            Close();
        }

        public void Clear()
        {
            letters.Clear();
            consonants.Clear();
            consonantCount = 0;
            hasLetter = false;
            hasVirama = false;
            joined = false;
            // Script is reset as well, so the caller sets it again before the next reading.
            Script = IndicScript.None;
        }

        public string For(SoundForm form)
        {
            // A copy, so Strip can blank vowels without changing the letters.
            string[] vowels = [.. letters.Select((letter) => letter.Vowel)];

            // Only Devanagari drops inherent vowels; the other scripts read every one.
            if (Script == IndicScript.Devanagari) Strip(vowels, form);

            StringBuilder builder = new();

            for (int position = 0; position < letters.Count; position++)
            {
                SoundLetter letter = letters[position];

                builder.Append(letter.Nasal ? AnusvaraAt(position) : letter.Consonants);
                builder.Append(vowels[position]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The inherent vowels Devanagari leaves unspoken: a final one after a sounded letter, and,
        /// in the spoken form, one between a sounded letter and a sounded single consonant.
        /// </summary>
        private void Strip(string[] vowels, SoundForm form)
        {
            int final  = letters.Count - 1;

            // A one-letter word, or a final letter with nothing sounded before it, keeps its
            // vowel.
            if (final >= 1 && Drop(final) && SoundsBefore(vowels, final) && !this.GlideKeepsVowel(vowels, final)) vowels[final] = string.Empty;

            if (form != SoundForm.Spoken) return;

            // Right to left, so a letter whose next letter already lost its vowel keeps its own;
            // of two candidates in a row only the later is stripped.
            for (int position = final - 1; position >= 1; position--)
            {
                if (Drop(position) && vowels[position - 1].Length > 0 && letters[position + 1].Count == 1 && vowels[position + 1].Length > 0) vowels[position] = string.Empty;
            }
        }

        /// <summary>
        /// Only a lone consonant with the inherent vowel can lose it; a cluster keeps its vowel.
        /// </summary>
        private bool Drop(int position) => letters[position].Inherent && letters[position].Count == 1;

        /// <summary>Whether anything before this letter sounds.</summary>
        private static bool SoundsBefore(string[] vowels, int position)
        {
            for (int before = 0; before < position; before++) if (vowels[before].Length > 0) return true;

            return false;
        }

        /// <summary>A final glide keeps its vowel after the vowel i or u.</summary>
        private bool GlideKeepsVowel(string[] vowels, int position)
        {
            bool keeps = letters[position].Consonants == SoundClasses.Glide;

            if (keeps)
            {
                string previous = vowels[position - 1];

                keeps = previous == SoundClasses.VowelI || previous == SoundClasses.VowelU;
            }

            return keeps;
        }

        /// <summary>What the anusvara is read as: the labial nasal in Malayalam and before <c>m</c> or <c>p</c>, otherwise the coronal one; at the end, the coronal one only in Devanagari.</summary>
        private string AnusvaraAt(int position)
        {
            if (Script == IndicScript.Malayalam) return SoundClasses.LabialNasal;

            if (position + 1 < letters.Count)
            {
                string then = letters[position + 1].Consonants;
                // Only the first character of the next letter's rewritten consonants decides.
                bool labial = then.Length > 0 && then[0] is 'm' or 'p';

                return labial ? SoundClasses.LabialNasal : SoundClasses.CoronalNasal;
            }

            // At the end of the reading only Devanagari uses the coronal nasal; the rest use the
            // labial one.
            return Script == IndicScript.Devanagari ? SoundClasses.CoronalNasal : SoundClasses.LabialNasal;
        }

        private void Closed(string vowel, bool inherent)
        {
            // Consonants are rewritten for the script only when the letter closes.
            letters.Add(new SoundLetter(IndicScripts.Rewrite(consonants.ToString(), Script), consonantCount, vowel, inherent, false));
            consonants.Clear();
            consonantCount = 0;
            hasLetter = false;
            hasVirama = false;
            joined = false;
        }

        /// <summary>
        /// Closes the letter being built: with the inherent vowel, or with none after a virama.
        /// </summary>
        private void Close()
        {
            // Nothing pending, nothing added; calling Close twice is harmless.
            if (hasLetter) Closed(hasVirama ? string.Empty : SoundClasses.VowelA, !hasVirama);
        }
    }
}
