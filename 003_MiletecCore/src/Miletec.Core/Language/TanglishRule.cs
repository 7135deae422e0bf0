namespace Miletec.Core.Language;

/// <summary>
/// One rule as the user sees it: the letters they type and the Tamil letters they type them
/// as.
/// </summary>
public readonly record struct TanglishRule(string Typed, string Tamil)
{
    /// <summary>Whether the rule writes its Tamil letter where an English-written word starts.</summary>
    public bool AtWordStart => Typed.StartsWith(TanglishTable.WordStart);

    /// <summary>The typed letters without the mark for a word's beginning.</summary>
    public string Letters => AtWordStart ? Typed[1..] : Typed;
}
