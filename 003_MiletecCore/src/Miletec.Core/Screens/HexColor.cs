using System.Buffers;
using System.Globalization;

namespace Miletec.Core.Screens;

/// <summary>Validation and normalisation for the BackgroundColor setting's "#rrggbb" hex strings.</summary>
/// <remarks>
/// Parses with the invariant culture, so the result never depends on the machine's culture.
/// </remarks>
public static class HexColor
{
    public const string Fallback = "#FFFFFF";

    /// <summary>Whether <paramref name="value"/> is a culture-independent #RRGGBB colour.</summary>
    public static bool IsValid(string value) => TryNormalize(value, out _);

    /// <summary>Canonical uppercase "#RRGGBB", or <see cref="Fallback"/> (#FFFFFF) for anything unreadable.</summary>
    /// <remarks>
    /// Fails safe by contract: never throws and never returns null.
    /// </remarks>
    public static string Normalize(string value) =>
        TryNormalize(value, out string? normalized) ? normalized : Fallback;

    /// <summary>
    /// Accepts "#rrggbb", "rrggbb", or the 8-character ARGB form some colour pickers emit - the
    /// alpha pair is dropped, never read. "#abc" and bare "abc" expand each digit to its pair
    /// (CSS convention).
    /// </summary>
    public static bool TryNormalize(string value, out string normalized)
    {
        normalized = Fallback;
        if (string.IsNullOrWhiteSpace(value)) return false;
        ReadOnlySpan<char> hex = value.AsSpan().Trim();
        if (hex.Length is > 0 && hex[0] is '#') hex = hex[1..];
        if (hex.Length is 8) hex = hex[2..];        //  drop a leading alpha pair

        if (hex.Length is 3)
        {
            Span<char> expanded = stackalloc char[6];
            for (int i = 0; i < 3; i++)
            {
                expanded[i * 2] = hex[i];
                expanded[i * 2 + 1] = hex[i];
            }
            return TryNormalizeSix(expanded, out normalized);
        }

        return hex.Length is 6 && TryNormalizeSix(hex, out normalized);
    }

    private static bool TryNormalizeSix(ReadOnlySpan<char> hex, out string normalized)
    {
        normalized = Fallback;
        //  NumberStyles.HexNumber parses culture-independently (no sign, no group/decimal separator,
        //  hex digits only).
        if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb)) return false;
        normalized = string.Create(7, rgb, static (span, rgb) =>
        {
            span[0] = '#';
            rgb.TryFormat(span[1..], out _, "X6", CultureInfo.InvariantCulture);
        });
        return true;
    }
}
