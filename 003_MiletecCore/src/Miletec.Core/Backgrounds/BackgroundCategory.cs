namespace Miletec.Core.Backgrounds;

/// <summary>
/// A user-made group of background items, with how many items it holds
/// and its place in the list.
/// </summary>
public sealed record BackgroundCategory(long Id, string Name, int ItemCount, int Position)
{
    /// <summary>The count for the settings list, pluralised where English does.</summary>
    public string ItemCountLabel => ItemCount == 1 ? $"{ItemCount} item" : $"{ItemCount} items";

    /// <summary>
    /// Turning the record into text gives only the name, not the record's generated list of
    /// members.
    /// </summary>
    public override string ToString() => Name;
}
