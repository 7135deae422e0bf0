/*
 * Tests RemoteAccess's pairing rules: the displayed key, its attempt limit and lifetime, and the
 * device cap. They also test QrCode's choice of symbol version. ReadVersionOne decodes a version 1
 * symbol independently: it removes each of the eight standard masks in turn, reads the data
 * modules in zigzag order, and returns the byte-mode text whenever the header, length and
 * terminator check out.
 */
using System.Text;
using Miletec.Core.Remote;

namespace Miletec.Tests.Core;

/// <summary>Pairing a phone with the key, and the QR code that carries the address.</summary>
public sealed class RemoteRulesTests
{
    /// <summary>
    /// A fixed instant makes every expiry check exact to the second.
    /// </summary>
    private static readonly DateTimeOffset Start = new(2026, 12, 6, 9, 0, 0, TimeSpan.Zero);

    [Fact]
    public void The_key_on_the_screen_pairs_a_phone_whose_token_then_stands()
    {
        var access = new RemoteAccess(Start);

        // TryPair returns an outcome and a token, while Pair, used below, returns only the token
        // or null.
        var pairing = access.TryPair(access.DisplayKey, Start);

        Assert.Equal(PairOutcome.Paired, pairing.Outcome);
        Assert.True(access.IsPaired(pairing.Token, Start.AddHours(1)));
        // A token with one extra character must not pass, so tokens are matched in full.
        Assert.False(access.IsPaired(pairing.Token + "x", Start.AddHours(1)));
        Assert.Equal(1, access.DeviceCount);
    }

    [Fact]
    public void Ten_wrong_keys_replace_the_key_but_keep_the_paired_phones()
    {
        var access = new RemoteAccess(Start);
        var token = access.Pair(access.DisplayKey, Start);
        var key = access.DisplayKey;
        // The key is shown in groups split by " - ". The wrong key is ten zeros unless the real
        // key starts with 0, in which case it is ten ones, so it can never match.
        var wrong = key.Replace(" - ", string.Empty)[0] == '0' ? "1111111111" : "0000000000";

        // MaxAttempts - 1 wrong tries leave the key in place; the next try, below, replaces it.
        for (var i = 0; i < RemoteAccess.MaxAttempts - 1; i++)
        {
            Assert.Equal(PairOutcome.Rejected, access.TryPair(wrong, Start).Outcome);
        }

        Assert.Equal(key, access.DisplayKey);
        access.TryPair(wrong, Start);

        Assert.NotEqual(key, access.DisplayKey);
        // The replaced key no longer pairs, yet the token issued before the replacement still
        // stands.
        Assert.Null(access.Pair(key, Start));
        Assert.True(access.IsPaired(token, Start));
        Assert.Equal(PairOutcome.Rejected, access.TryPair(null, Start).Outcome);
    }

    [Fact]
    public void A_key_and_its_pairings_end_with_their_day()
    {
        var access = new RemoteAccess(Start);
        var key = access.DisplayKey;
        var token = access.Pair(key, Start);

        // A token holds until one second before Start + Lifetime and fails at that exact instant;
        // reading at that time also replaces the displayed key.
        Assert.True(access.IsPaired(token, Start + RemoteAccess.Lifetime - TimeSpan.FromSeconds(1)));
        Assert.False(access.IsPaired(token, Start + RemoteAccess.Lifetime));
        Assert.NotEqual(key, access.DisplayKey);
        Assert.Null(access.Pair(key, Start + RemoteAccess.Lifetime));
    }

    [Fact]
    public void No_more_than_eight_phones_are_in_at_once()
    {
        var access = new RemoteAccess(Start);
        // Pairs MaxDevices phones with the same displayed key, which fills every slot.
        var tokens = Enumerable.Range(0, RemoteAccess.MaxDevices).Select(_ => access.Pair(access.DisplayKey, Start)).ToList();

        var ninth = access.TryPair(access.DisplayKey, Start);

        Assert.Equal(PairOutcome.TooManyDevices, ninth.Outcome);
        Assert.Null(ninth.Token);
        // Revoking one token frees a slot, so the next pairing succeeds.
        access.Revoke(tokens[0]);
        Assert.Equal(PairOutcome.Paired, access.TryPair(access.DisplayKey, Start).Outcome);
    }

    [Fact]
    public void A_QR_code_reads_back_as_the_text_it_carries()
    {
        // é takes two bytes in UTF-8, so the text is 13 bytes long and fits a version 1 symbol,
        // which is 21 modules wide.
        var symbol = QrCode.Encode("http://1.2/é");

        Assert.NotNull(symbol);
        Assert.Equal((1, 21), (symbol.Version, symbol.Size));
        Assert.Contains("http://1.2/é", ReadVersionOne(symbol));
    }

    [Fact]
    public void A_QR_code_takes_the_smallest_version_that_holds_the_text()
    {
        // Fourteen bytes are the most that fit version 1, and one more byte moves the text up to
        // version 2.
        Assert.Equal(1, QrCode.Encode(new string('a', 14))!.Version);
        Assert.Equal(2, QrCode.Encode(new string('a', 15))!.Version);
        Assert.Equal(10, QrCode.Encode(new string('a', QrCode.MaxBytes))!.Version);
        Assert.Null(QrCode.Encode(new string('a', QrCode.MaxBytes + 1)));
        Assert.Null(QrCode.Encode(string.Empty));
        // (0,0) and (6,6) lie on a finder pattern's dark outer ring, and (1,1) lies on its light
        // inner ring.
        Assert.True(QrCode.Encode("x")!.IsDark(0, 0) && QrCode.Encode("x")!.IsDark(6, 6) && !QrCode.Encode("x")!.IsDark(1, 1));
    }

    /// <summary>
    /// Reads a version 1 symbol the way a phone does: each mask is tried, the modules are read in
    /// the zigzag order, and the byte-mode segment is decoded from the sixteen data codewords.
    /// </summary>
    private static IEnumerable<string> ReadVersionOne(QrSymbol symbol)
    {
        // The eight standard QR mask conditions, with i as the row and j as the column. A module
        // is unmasked by XOR with the condition.
        Func<int, int, bool>[] masks =
        [
            (i, j) => (i + j) % 2 == 0, (i, _) => i % 2 == 0, (_, j) => j % 3 == 0, (i, j) => (i + j) % 3 == 0,
            (i, j) => ((i / 2) + (j / 3)) % 2 == 0, (i, j) => ((i * j) % 2) + ((i * j) % 3) == 0,
            (i, j) => (((i * j) % 2) + ((i * j) % 3)) % 2 == 0, (i, j) => (((i + j) % 2) + ((i * j) % 3)) % 2 == 0,
        ];
        const int size = 21;
        // Marks the function modules of a version 1 symbol: the timing row and column 6, and the
        // three finder and format areas. The data read skips all of these.
        bool Function(int r, int c) => r == 6 || c == 6 || (r < 9 && c < 9) || (r < 9 && c >= size - 8) || (r >= size - 8 && c < 9);

        foreach (var mask in masks)
        {
            var bits = new List<bool>();
            var upward = true;
            // Reads two-column strips from the right edge. At column 6 the strip shifts left by
            // one so that the vertical timing column is skipped.
            for (var right = size - 1; right > 0; right -= 2)
            {
                if (right == 6) right--;
                for (var step = 0; step < size; step++)
                {
                    // Strips alternate direction, starting upward from the bottom row.
                    var row = upward ? size - 1 - step : step;
                    for (var c = right; c > right - 2; c--)
                    {
                        if (!Function(row, c)) bits.Add(symbol.IsDark(row, c) ^ mask(row, c));
                    }
                }

                upward = !upward;
            }

            // Reads count bits starting at index at, most significant first.
            int Read(int at, int count) => Enumerable.Range(at, count).Aggregate(0, (value, i) => (value << 1) | (bits[i] ? 1 : 0));
            // 0100 is the byte-mode indicator; any other value means this mask is wrong.
            if (Read(0, 4) != 0b0100) continue;
            // In version 1, the byte-mode character count is 8 bits.
            var length = Read(4, 8);
            // Version 1 cannot hold more than 14 bytes, so a larger count means the wrong mask was
            // removed.
            if (length > 14) continue;
            var text = Encoding.UTF8.GetString(Enumerable.Range(0, length).Select(i => (byte)Read(12 + (8 * i), 8)).ToArray());
            // For 13 bytes the terminator starts at bit 12 + 104 = 116 and must read 0000 before
            // the text is accepted.
            if (Read(12 + (8 * length), 4) == 0) yield return text;
        }
    }
}
