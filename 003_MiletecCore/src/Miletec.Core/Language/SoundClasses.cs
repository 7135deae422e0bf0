namespace Miletec.Core.Language;

/// <summary>
/// The sound classes a reading is written in: one short run of lower-case ASCII letters for each
/// class, chosen so that one word reads the same in every script <see cref="IndicSounds"/> knows,
/// and in Tanglish once <see cref="TanglishTable"/> has spelled it in Tamil.
/// </summary>
/// <remarks>
/// <para>
/// Voiced and unvoiced, aspirated and plain, dental and retroflex fall together, and so do the
/// short and long vowels. The vowel e is read as i, as the Tanglish table writes a typed e.
/// </para>
/// <para>
/// The capital N and R are position marks: a letter that carries one is settled by
/// <see cref="IndicScripts.Rewrite"/>, which folds the clusters below and writes the marks as
/// plain n and r, so no mark reaches a reading. Only classes that never stand outside a written
/// letter carry one. The readings are stored in <c>songs_sounds</c>; a changed value asks for a
/// rebuild of that table.
/// </para>
/// </remarks>
internal static class SoundClasses
{
    public const string Velar = "k";
    public const string VelarNasal = "Ng";
    public const string Palatal = "s";
    public const string Coronal = "t";
    public const string CoronalNasal = "n";
    public const string Labial = "p";
    public const string LabialNasal = "m";
    public const string LabioDental = "v";
    public const string Glide = "y";
    public const string Rhotic = "r";
    public const string HardRhotic = "R";
    public const string Lateral = "l";

    public const string VowelA = "a";
    public const string VowelAi = "ai";
    public const string VowelI = "i";
    public const string VowelU = "u";
    public const string VowelE = VowelI;
    public const string VowelO = "o";
    public const string VocalicL = "lu";
    public const string VocalicR = "ru";
    public const string DevanagariVocalicR = "ri";

    /// <summary>The velar nasal before a velar, as in ங்க: said as the nasal alone.</summary>
    public const string ClusterFrom = VelarNasal + Velar;
    public const string ClusterTo = VelarNasal;

    /// <summary>The doubled hard r, as in ற்ற.</summary>
    public const string FirstFold = HardRhotic + HardRhotic;

    /// <summary>The hard r after n, as in ன்ற.</summary>
    public const string SecondFold = CoronalNasal + HardRhotic;

    /// <summary>Tamil says ற்ற as tr.</summary>
    public const string TamilFirstFold = Coronal + Rhotic;

    /// <summary>Tamil says ன்ற as ndr.</summary>
    public const string TamilSecondFold = CoronalNasal + Coronal + Rhotic;

    /// <summary>Malayalam says ന്റ as nt (and റ്റ as a plain t).</summary>
    public const string MalayalamSecondFold = CoronalNasal + Coronal;

    /// <summary>The ayi a reading writes out as ai, so ஆயிரம் and a typed airam meet.</summary>
    public const string DisplayFold = VowelA + Glide + VowelI;
}
