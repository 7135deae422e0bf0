using System.Globalization;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// The one place UI code asks the string catalog for a string. Looks up
/// <see cref="CultureInfo.CurrentUICulture"/>.
///
/// A missing key is returned as <c>[Key]</c>, not <c>null</c> and not a
/// thrown exception: it stays on the screen where whoever looks sees
/// immediately what needs filling in.
/// </summary>
public static class Text
{
    public static string Get(string key)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        return Strings.ResourceManager.GetString(key, CultureInfo.CurrentUICulture)
               ?? $"[{key}]";
    }

    /// <summary>
    /// Fills the localized pattern; when that pattern does not fit the
    /// arguments, the invariant pattern is tried, and failing both the
    /// unfilled pattern is returned.
    /// </summary>
    public static string Format(string key, params object[] values) =>
        Filled(Get(key), values)
        ?? Filled(Strings.ResourceManager.GetString(key, CultureInfo.InvariantCulture), values)
        ?? Get(key);

    /// <summary>
    /// The pattern filled under the current culture, or null when there is
    /// no pattern or it does not fit the arguments.
    /// </summary>
    internal static string? Filled(string? pattern, object[] values)
    {
        if (pattern is null)
            return null;

        try
        {
            return string.Format(CultureInfo.CurrentCulture, pattern, values);
        }
        catch (FormatException) { }

        return null;
    }
}
