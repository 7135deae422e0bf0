using System.Diagnostics.CodeAnalysis;

namespace Miletec.Core.Remote;

/// <summary>
///     The key shown on the screen and typed on a device, so that a stranger in
///     the congregation cannot decide what the screen shows.
/// </summary>
/// <remarks>
///     Only someone who can see the screen can read it off.
/// </remarks>
public static class RemoteKey {
    /// <summary>How many digits it is to type.</summary>
    public const int Digits = 10;

    /// <summary>The groups it is shown in, read aloud one at a time.</summary>
    private static ReadOnlySpan<int> Groups => [3, 2, 3, 2];

    /// <summary>What stands between the groups.</summary>
    private const string Separator = " - ";

    /// <summary>A fresh key for the display.</summary>
    public static string Generate() {
        // GetInt32's bound is exclusive, so with Digits at ten each character is 0 to 9 with equal
        // odds.
        Span<char> digits = stackalloc char[Digits];
        for (var i = 0; i < Digits; i++)
            digits[i] = (char)('0' + System.Security.Cryptography.RandomNumberGenerator.GetInt32(Digits));
        return new string(digits);
    }

    /// <summary>The key a run of random bytes makes, or null if there are not enough usable ones.</summary>
    /// <remarks>
    ///     Rejection rather than a modulus: 256 is not a multiple of ten, so reducing
    ///     modulo it would count some digits more often than others, and the cost is only
    ///     that the occasional byte is spent without being read. <c>0xFA</c> is where that
    ///     stops, because it is the largest multiple of ten below 256.
    /// </remarks>
    public static string? FromEntropy(System.ReadOnlySpan<byte> entropy) {
        Span<char> digits = stackalloc char[Digits];
        var read = 0;

        foreach (var b in entropy) {
            // 0xFA is 250. Bytes 250 to 255 are skipped, which leaves exactly 25 byte values for
            // each digit. 0xF9 (249) gives 9.
            if (b >= 0xFA) continue;

            digits[read++] = (char)('0' + b % Digits);
            // Returns once ten digits are read; later bytes are never looked at.
            if (read == Digits) return new string(digits);
        }
        // Ten bytes with even one at 0xFA or above give null.
        return null;
    }

    /// <summary>How it is shown — in groups of three and two, for saying over a noisy room.</summary>
    public static string Format(string key) {
        // A malformed key shows as empty instead of throwing.
        if (!IsKey(key)) return string.Empty;

        // Groups must add up to Digits, or AsSpan throws or leaves digits off. The capacity is 10
        // digits plus 3 separators of 3 characters, 19, the exact length of "012 - 34 - 567 - 89".
        var text = new System.Text.StringBuilder(Digits + Separator.Length * (Groups.Length - 1));
        var dealt = 0;
        for (var i = 0; i < Groups.Length; i++) {
            if (i > 0) text.Append(Separator);
            text.Append(key.AsSpan(dealt, Groups[i]));
            dealt += Groups[i];
        }

        return text.ToString();
    }

    /// <summary>
    ///     The ten digits of what was typed, in whatever grouping it was read aloud in,
    ///     skipping anything that is not a digit — or null if there are not exactly that many.
    /// </summary>
    public static string? Normalise(string? typed) {
        // Refused on length before anything is walked: this is a pre-authentication
        // handler, so the boundary does the refusing.
        if (string.IsNullOrEmpty(typed) || typed.Length > 64) return null;

        Span<char> digits = stackalloc char[Digits];
        var read = 0;

        // "012-345 6789" normalises to "0123456789". Letters, spaces and dashes are all skipped.
        foreach (var ch in typed) {
            if (ch is < '0' or > '9') continue;
            // An eleventh digit refuses the whole input instead of truncating it.
            if (read == Digits) return null;

            digits[read++] = ch;
        }

        return read == Digits ? new string(digits) : null;
    }

    /// <summary>Whether a generated key has the shape every other operation assumes of it.</summary>
    public static bool IsKey([NotNullWhen(true)] string? key)
        => key is { Length: Digits }
           && key.All(c => c is >= '0' and <= '9');

    /// <summary>Compared whole and in constant time, so the time taken says nothing about where it differs.</summary>
    public static bool Matches(string expected, string? typed)
        => IsKey(expected) && IsKey(typed)
                           && System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                               System.Text.Encoding.ASCII.GetBytes(expected),
                               System.Text.Encoding.ASCII.GetBytes(typed));
}
