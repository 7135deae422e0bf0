namespace Miletec.Core.Primitives;

/// <summary>
/// Turns a stored enum name into its value, treating an unrecognised name as "not there".
/// </summary>
/// <remarks>
/// "Not there", not "couldn't find": this is for a name taken from stored settings or from the outside, and in both
/// the right response to one that no longer means anything is to use the fallback. What a caller cannot tell apart
/// here is a vanished name from one of a different case, which is deliberate - matching case-insensitively would
/// accept names that <c>Enum.TryParse</c> rejects, so "PAUSED" would keep meaning what plenty of code checks it does
/// not mean.
/// </remarks>
public static class StoredName
{
    /// <summary>
    /// Finds the value with this name, or <see langword="false"/> when the name is not one of them.
    /// </summary>
    public static bool TryRead<TEnum>(string? stored, out TEnum value)
        where TEnum : struct, Enum
    {
        if (stored is not null)
        {
            foreach (TEnum candidate in Enum.GetValues<TEnum>())
            {
                if (string.Equals(candidate.ToString(), stored, StringComparison.Ordinal))
                {
                    value = candidate;
                    return true;
                }
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// The value with this name, or <paramref name="fallback"/> when the name is not one of them.
    /// </summary>
    public static TEnum Read<TEnum>(string? stored, TEnum fallback)
        where TEnum : struct, Enum =>
        TryRead(stored, out TEnum value) ? value : fallback;
}
