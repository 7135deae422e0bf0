namespace Miletec.Core.Language;

/// <summary>An Indic script a letter belongs to.</summary>
public enum IndicScript
{
    None,
    Devanagari,
    Tamil,
    Telugu,
    Kannada,
    Malayalam,
}
