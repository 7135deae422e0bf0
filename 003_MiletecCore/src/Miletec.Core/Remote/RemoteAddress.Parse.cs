/*
 * Splits the text on dots and builds each of the four numbers digit by digit, rejecting the whole
 * address at the first bad part.
 */
namespace Miletec.Core.Remote;

public static partial class RemoteAddress {
    /// <summary>
    ///     Reads a dotted-quad IPv4 address: four decimal parts of one to three digits, each 0-255.
    /// </summary>
    private static bool TryParse(string? address, out int a, out int b, out int c, out int d) {
        // Zeroed first, so every false return leaves all four outs at 0.
        a = b = c = d = 0;
        if (string.IsNullOrEmpty(address)) return false;

        var parts = address.Split('.');
        if (parts.Length != 4) return false;

        var values = new int[4];
        for (var i = 0; i < 4; i++) {
            var part = parts[i];
            // At most three digits keeps the value under 1000, so it cannot overflow. Leading
            // zeros pass: "010" reads as 10.
            if (part.Length is 0 or > 3) return false;

            var value = 0;
            foreach (var ch in part) {
                if (!char.IsAsciiDigit(ch)) return false;
                value = value * 10 + (ch - '0');
            }

            // For example, "256" passes the length check but fails here.
            if (value > 255) return false;
            values[i] = value;
        }

        (a, b, c, d) = (values[0], values[1], values[2], values[3]);
        return true;
    }
}
