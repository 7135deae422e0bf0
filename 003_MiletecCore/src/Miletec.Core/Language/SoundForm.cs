namespace Miletec.Core.Language;

/// <summary>How a word is reduced to its sounds.</summary>
public enum SoundForm
{
    /// <summary>As it is said.</summary>
    Spoken,

    /// <summary>As it is written, letter by letter.</summary>
    Spelled,
}
