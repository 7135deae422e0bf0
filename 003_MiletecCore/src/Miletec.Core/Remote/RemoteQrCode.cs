namespace Miletec.Core.Remote;

/// <summary>
/// A pure QR encoder, for the page the host opens.
///
/// This is byte mode only, at error-correction level M, and versions one to
/// ten - which carry up to two hundred and thirteen bytes.
/// </summary>
public static class QrCode
{
    /// <summary>The lowest version - 21 modules either way.</summary>
    public const int MinVersion = 1;

    /// <summary>The highest version encoded.</summary>
    public const int MaxVersion = 10;

    /// <summary>The most bytes any version here carries - version ten, at error-correction level M.</summary>
    public const int MaxBytes = 213;

    /// <summary>The error-correction level bits of the format information: level M.</summary>
    private const int FormatLevelBits = 0;

    /// <summary>The generator polynomial of the format information's BCH code.</summary>
    private const int FormatGenerator = 0x537;

    /// <summary>The pattern the format information is XORed with.</summary>
    private const int FormatMask = 0x5412;

    /// <summary>The generator polynomial of the version information's BCH code.</summary>
    private const int VersionGenerator = 0x1F25;

    /// <summary>The pad codewords that fill the unused data capacity, in alternation.</summary>
    private static ReadOnlySpan<byte> PadBytes =>
    [
        0b11101100,
        0b00010001,
    ];

    /// <summary>
    /// Encodes <paramref name="text"/> as a version 1-10 byte-mode symbol at
    /// error-correction level M, or reports that it is too long for one.
    /// Pure: the same text encodes to the same symbol on any machine.
    /// </summary>
    /// <param name="text">The characters to put in, read as UTF-8.</param>
    /// <returns>
    /// The symbol - its version and every one of its modules - or <c>null</c>
    /// when <paramref name="text"/> is empty, holds more than MaxBytes of
    /// UTF-8, or will not fit in any version this encodes.
    /// </returns>
    public static QrSymbol? Encode(string text)
    {
        // No symbol is made for null or empty text.
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        // The limits apply to UTF-8 bytes, not characters. A character outside ASCII takes two to
        // four bytes, so text of 213 characters or fewer can still be too long.
        var data = System.Text.Encoding.UTF8.GetBytes(text);

        if (data.Length > MaxBytes || data.Length == 0)
        {
            return null;
        }

        var version = SmallestVersion(data.Length);

        if (version is null)
        {
            return null;
        }

        // The data is padded to the version's full data capacity first, because the block split in
        // Interleave slices exactly that many codewords.
        return new QrMatrix(version.Value).Draw(Interleave(version.Value, PadData(version.Value, data)));
    }

    /// <summary>
    /// The smallest version carrying <paramref name="byteCount"/> in byte
    /// mode at error-correction level M, or <c>null</c> when none of ours
    /// does.
    /// </summary>
    private static int? SmallestVersion(int byteCount)
    {
        // Versions are tried in ascending order, so the first one that fits is the smallest.
        for (var version = MinVersion; version <= MaxVersion; version++)
        {
            if (byteCount <= DataCodewords(version))
            {
                return version;
            }
        }

        return null;
    }

    /// <summary>
    /// How many bytes a level-M symbol of this version carries in byte mode:
    /// what is left once the mode indicator and the character count take
    /// their bits away, rounded down to a whole byte.
    /// </summary>
    private static int DataCodewords(int version)
    {
        // For version 1, with 16 data codewords: (128 - 4 - 8) / 8 = 14 bytes. For version 10:
        // (1728 - 4 - 16) / 8 = 213, which is MaxBytes.
        return (TotalDataCodewords(version) * 8 - 4 - CountBits(version)) / 8;
    }

    /// <summary>
    /// How long the character count is in this byte-mode symbol: eight bits
    /// below version ten, sixteen from it on.
    /// </summary>
    private static int CountBits(int version)
    {
        // The character count field is wider only at version 10 and above.
        return version < MaxVersion ? 8 : 16;
    }

    /// <summary>
    /// The symbol's data codewords, summed over its block groups in
    /// <see cref="BlockLayouts"/>.
    /// </summary>
    private static int TotalDataCodewords(int version)
    {
        // The table is indexed from version one, so a version outside 1-10 throws on the array
        // access.
        var layout = BlockLayouts[version - 1];
        // For version 10: 4 × 43 + 1 × 44 = 216.
        return (layout[1] * layout[2]) + (layout[3] * layout[4]);
    }

    /// <summary>
    /// Puts the data into its codewords - the mode indicator, the character
    /// count, the terminator and the byte-boundary fill - then fills the rest
    /// out with the standard's two pad codewords in alternation.
    /// </summary>
    private static byte[] PadData(int version, byte[] data)
    {
        var capacity = TotalDataCodewords(version);
        var writer = new BitWriter(capacity);

        // 0100 is the byte-mode indicator.
        writer.Write(0b0100, 4);
        writer.Write(data.Length, CountBits(version));

        foreach (var value in data)
        {
            writer.Write(value, 8);
        }

        // The terminator is up to four zero bits, and shorter when fewer bits remain. Version 1
        // with 14 bytes has written 124 of its 128 bits, so it gets exactly four and no pad
        // codewords.
        writer.Write(0, Math.Min(4, (capacity * 8) - writer.Length));
        // ToBytes returns only whole bytes, so a partly filled byte must be completed here or it
        // would be lost.
        writer.AlignToByte();

        var pad = 0;
        while (writer.Bytes < capacity)
        {
            // Pad codewords alternate, starting from the first in PadBytes.
            writer.Write(PadBytes[pad % PadBytes.Length], 8);
            pad++;
        }

        return writer.ToBytes();
    }

    /// <summary>
    /// Cuts the data into the symbol's coding blocks, gives each one the
    /// Reed-Solomon check codewords that protect it, then lays the result out
    /// the way the symbol is read: every block's n-th data codeword before any
    /// block's (n+1)-th, then the check codewords the same way.
    /// </summary>
    private static byte[] Interleave(int version, byte[] data)
    {
        var layout = BlockLayouts[version - 1];
        var errorCodewords = layout[0];

        var blockData = new List<byte[]>();
        var blockCheck = new List<byte[]>();

        var position = 0;

        // Every version has two group slots. A group with zero blocks contributes nothing.
        for (var group = 0; group < 2; group++)
        {
            var blocks = layout[1 + (group * 2)];
            var size = layout[2 + (group * 2)];

            for (var index = 0; index < blocks; index++)
            {
                // Blocks take consecutive slices in table order. Second-group blocks are one
                // codeword longer.
                var slice = data[position..(position + size)];
                position += size;

                blockData.Add(slice);
                blockCheck.Add(ReedSolomon.Remainder(slice, errorCodewords));
            }
        }

        var output = new List<byte>(data.Length + (blockData.Count * errorCodewords));

        var longest = blockData.Max(b => b.Length);

        // A shorter block has no codeword at the last index and is skipped there. For version 8 (2
        // × 38, then 2 × 39), index 38 comes from the last two blocks only.
        for (var index = 0; index < longest; index++)
        {
            foreach (var block in blockData)
            {
                if (index < block.Length)
                {
                    output.Add(block[index]);
                }
            }
        }

        // Every block has the same number of check codewords, so nothing is skipped here.
        for (var index = 0; index < errorCodewords; index++)
        {
            foreach (var block in blockCheck)
            {
                output.Add(block[index]);
            }
        }

        return [.. output];
    }

    /// <summary>
    /// Per version, at level M: the check codewords per block, then the
    /// number of blocks and the data codewords per block of the first group,
    /// then the same of the second.
    /// </summary>
    private static readonly int[][] BlockLayouts =
    [
        [10, 1, 16, 0, 0],
        [16, 1, 28, 0, 0],
        [26, 1, 44, 0, 0],
        [18, 2, 32, 0, 0],
        [24, 2, 43, 0, 0],
        [16, 4, 27, 0, 0],
        [18, 4, 31, 0, 0],
        [22, 2, 38, 2, 39],
        [22, 3, 36, 2, 37],
        [26, 4, 43, 1, 44],
    ];

    /// <summary>Per version, the row and column centres of the alignment patterns.</summary>
    private static readonly int[][] AlignmentCentres =
    [
        [],
        [6, 18],
        [6, 22],
        [6, 26],
        [6, 30],
        [6, 34],
        [6, 22, 38],
        [6, 24, 42],
        [6, 26, 46],
        [6, 28, 50],
    ];

    /// <summary>Collects bits most significant first and packs them into bytes.</summary>
    private sealed class BitWriter
    {
        private readonly List<byte> bytes;
        private int current;
        private int pending;

        public BitWriter(int capacity)
        {
            bytes = new List<byte>(capacity);
        }

        /// <summary>The number of bits written so far.</summary>
        public int Length => (bytes.Count * 8) + pending;

        /// <summary>The number of whole bytes written so far.</summary>
        public int Bytes => bytes.Count;

        /// <summary>
        /// Writes the low `bits` bits of value, most significant first. Any higher bits are
        /// ignored.
        /// </summary>
        public void Write(int value, int bits)
        {
            for (var index = bits - 1; index >= 0; index--)
            {
                current = (current << 1) | ((value >> index) & 1);
                pending++;

                if (pending == 8)
                {
                    bytes.Add((byte)current);
                    current = 0;
                    pending = 0;
                }
            }
        }

        /// <summary>
        /// Zero bits complete the current byte. When already aligned, nothing is written.
        /// </summary>
        public void AlignToByte()
        {
            if (pending > 0)
            {
                Write(0, 8 - pending);
            }
        }

        /// <summary>
        /// Bits still pending in a partial byte are not included.
        /// </summary>
        public byte[] ToBytes()
        {
            return bytes.ToArray();
        }
    }

    /// <summary>
    /// The module grid of one symbol: draws the function patterns, places the
    /// codewords, and picks the mask with the lowest penalty.
    /// </summary>
    private sealed class QrMatrix
    {
        private readonly int version;
        private readonly int size;
        private bool[,] modules;
        private readonly bool[,] reserved;

        public QrMatrix(int version)
        {
            this.version = version;
            // Version 1 gives 21 modules, version 10 gives 57.
            size = 17 + (version * 4);
            modules = new bool[size, size];
            reserved = new bool[size, size];
        }

        public QrSymbol Draw(byte[] codewords)
        {
            // Function patterns come first because PlaceData fills only unreserved modules.
            // ChooseMask restores the unmasked grid, so the chosen mask is applied again. The
            // format is drawn after masking because it encodes the mask and must not be masked
            // itself.
            DrawFunctionPatterns();
            PlaceData(codewords);
            var mask = ChooseMask();
            ApplyMask(mask);
            DrawFormat(mask);
            DrawVersion();
            return new QrSymbol(version, size, modules);
        }

        private void DrawFunctionPatterns()
        {
            foreach (var (top, left) in new[] { (0, 0), (0, size - 7), (size - 7, 0) })
            {
                // The range -1..7 takes in the one-module light separator around each finder. Set
                // drops any part that falls outside the grid.
                for (var row = -1; row <= 7; row++)
                {
                    for (var column = -1; column <= 7; column++)
                    {
                        var ring = (row is >= 0 and <= 6 && (column == 0 || column == 6))
                            || (column is >= 0 and <= 6 && (row == 0 || row == 6));
                        var core = row is >= 2 and <= 4 && column is >= 2 and <= 4;
                        Set(top + row, left + column, ring || core);
                    }
                }
            }

            // The timing patterns run between the finders and are dark on even indices.
            for (var index = 8; index < size - 8; index++)
            {
                Set(6, index, index % 2 == 0);
                Set(index, 6, index % 2 == 0);
            }

            var centres = AlignmentCentres[version - 1];
            var last = size - 7;

            foreach (var row in centres)
            {
                foreach (var column in centres)
                {
                    // Alignment centres that would land on a finder are skipped. Centres on a
                    // timing line are still drawn.
                    var overlapsFinder = (row == 6 && column == 6)
                        || (row == 6 && column == last)
                        || (row == last && column == 6);

                    if (overlapsFinder)
                    {
                        continue;
                    }

                    for (var dr = -2; dr <= 2; dr++)
                    {
                        for (var dc = -2; dc <= 2; dc++)
                        {
                            // The result is a dark centre, a light ring and a dark outer ring.
                            Set(row + dr, column + dc, Math.Max(Math.Abs(dr), Math.Abs(dc)) != 1);
                        }
                    }
                }
            }

            // This module is always dark.
            Set(size - 8, 8, true);

            // The format areas are reserved now so data avoids them. Their bits are written only
            // once the mask is known.
            for (var index = 0; index <= 8; index++)
            {
                Reserve(8, index);
                Reserve(index, 8);
            }

            for (var index = 0; index < 8; index++)
            {
                Reserve(8, size - 1 - index);
                Reserve(size - 1 - index, 8);
            }

            if (version < 7)
            {
                return;
            }

            // These are the two 6 × 3 version-information blocks, present from version 7 on.
            for (var row = 0; row < 6; row++)
            {
                for (var column = 0; column < 3; column++)
                {
                    Reserve(row, size - 11 + column);
                    Reserve(size - 11 + column, row);
                }
            }
        }

        private void Set(int row, int column, bool dark)
        {
            // Out-of-grid coordinates are ignored, which lets the finder loop overrun the edges.
            if (row < 0 || row >= size || column < 0 || column >= size)
            {
                return;
            }

            modules[row, column] = dark;
            reserved[row, column] = true;
        }

        private void Reserve(int row, int column)
        {
            if (row >= 0 && row < size && column >= 0 && column < size)
            {
                reserved[row, column] = true;
            }
        }

        private void PlaceData(byte[] data)
        {
            var bit = 0;
            var upward = true;

            // Data is placed in two-column strips from the right, alternating up and down.
            for (var column = size - 1; column >= 1; column -= 2)
            {
                // Column 6 holds the vertical timing pattern. From here on every strip sits one
                // column further left.
                if (column == 6)
                {
                    column = 5;
                }

                for (var step = 0; step < size; step++)
                {
                    var row = upward ? size - 1 - step : step;

                    for (var offset = 0; offset < 2; offset++)
                    {
                        var current = column - offset;

                        // Once the codewords run out, the remaining free modules stay light.
                        if (!reserved[row, current] && bit < data.Length * 8)
                        {
                            modules[row, current] = ((data[bit / 8] >> (7 - (bit % 8))) & 1) == 1;
                            bit++;
                        }
                    }
                }

                upward = !upward;
            }
        }

        private void ApplyMask(int mask)
        {
            for (var row = 0; row < size; row++)
            {
                for (var column = 0; column < size; column++)
                {
                    // Reserved modules are never masked. The mask toggles modules, so applying the
                    // same mask twice undoes it.
                    if (!reserved[row, column] && MaskBit(mask, row, column))
                    {
                        modules[row, column] = !modules[row, column];
                    }
                }
            }
        }

        private static bool MaskBit(int mask, int row, int column)
        {
            return mask switch
            {
                0 => (row + column) % 2 == 0,
                1 => row % 2 == 0,
                2 => column % 3 == 0,
                3 => (row + column) % 3 == 0,
                4 => ((row / 2) + (column / 3)) % 2 == 0,
                5 => ((row * column) % 2) + ((row * column) % 3) == 0,
                6 => (((row * column) % 2) + ((row * column) % 3)) % 2 == 0,
                _ => (((row + column) % 2) + ((row * column) % 3)) % 2 == 0,
            };
        }

        private int ChooseMask()
        {
            var saved = (bool[,])modules.Clone();
            var best = 0;
            var lowest = int.MaxValue;

            for (var mask = 0; mask < 8; mask++)
            {
                // Each mask starts from the same unmasked grid.
                modules = (bool[,])saved.Clone();
                ApplyMask(mask);
                // The format bits are drawn so their modules count toward the penalty.
                DrawFormat(mask);

                var penalty = Penalty();

                // The comparison is strict, so on a tie the lower-numbered mask wins.
                if (penalty < lowest)
                {
                    lowest = penalty;
                    best = mask;
                }
            }

            modules = saved;
            return best;
        }

        private int Penalty()
        {
            var penalty = 0;
            var dark = 0;

            for (var line = 0; line < size; line++)
            {
                penalty += RunPenalty(line, true);
                penalty += RunPenalty(line, false);
            }

            for (var row = 0; row < size; row++)
            {
                for (var column = 0; column < size; column++)
                {
                    if (modules[row, column])
                    {
                        dark++;
                    }

                    // Each 2 × 2 block of one colour scores 3, and overlapping blocks each count.
                    if (row + 1 < size && column + 1 < size)
                    {
                        var colour = modules[row, column];

                        if (colour == modules[row, column + 1]
                            && colour == modules[row + 1, column]
                            && colour == modules[row + 1, column + 1])
                        {
                            penalty += 3;
                        }
                    }

                    penalty += FinderPenalty(row, column, true);
                    penalty += FinderPenalty(row, column, false);
                }
            }

            // Integer division throughout: 58% dark gives 8 / 5 = 1, which scores 10.
            var percent = dark * 100 / (size * size);
            return penalty + (Math.Abs(percent - 50) / 5 * 10);
        }

        private int RunPenalty(int line, bool horizontal)
        {
            var total = 0;
            var run = 1;

            for (var index = 1; index < size; index++)
            {
                var previous = horizontal ? modules[line, index - 1] : modules[index - 1, line];
                var current = horizontal ? modules[line, index] : modules[index, line];

                if (current == previous)
                {
                    run++;
                }
                else
                {
                    if (run >= 5)
                    {
                        // A run of five scores 3, and each further module adds one.
                        total += run - 2;
                    }

                    run = 1;
                }
            }

            // The run that reaches the edge is scored here.
            if (run < 5)
            {
                return total;
            }

            return total + run - 2;
        }

        private int FinderPenalty(int row, int column, bool horizontal)
        {
            // The 11-module window must fit inside the grid.
            if (horizontal ? column + 11 > size : row + 11 > size)
            {
                return 0;
            }

            Span<bool> window = stackalloc bool[11];

            for (var index = 0; index < 11; index++)
            {
                window[index] = horizontal ? modules[row, column + index] : modules[row + index, column];
            }

            // The two patterns are dark-light-dark-dark-dark-light-dark with four light modules
            // before or after.
            ReadOnlySpan<bool> before = [false, false, false, false, true, false, true, true, true, false, true];
            ReadOnlySpan<bool> after = [true, false, true, true, true, false, true, false, false, false, false];

            if (!window.SequenceEqual(before) && !window.SequenceEqual(after))
            {
                return 0;
            }

            return 40;
        }

        private void DrawFormat(int mask)
        {
            // Five data bits: two for the level, three for the mask.
            var data = (FormatLevelBits << 3) | mask;
            var remainder = data << 10;

            // Dividing by the degree-10 generator leaves a 10-bit remainder, making 15 bits in
            // all.
            for (var index = 4; index >= 0; index--)
            {
                if (((remainder >> (index + 10)) & 1) == 1)
                {
                    remainder ^= FormatGenerator << index;
                }
            }

            var format = ((data << 10) | remainder) ^ FormatMask;

            // The first copy runs down column 8, skipping row 6, which is timing.
            for (var index = 0; index <= 5; index++)
            {
                modules[index, 8] = Bit(format, index);
            }

            modules[7, 8] = Bit(format, 6);
            modules[8, 8] = Bit(format, 7);
            // Column 6, the timing column, is skipped.
            modules[8, 7] = Bit(format, 8);

            for (var index = 9; index < 15; index++)
            {
                modules[8, 14 - index] = Bit(format, index);
            }

            // The second copy runs along row 8 from the right edge, then down column 8 to the
            // bottom, clear of the dark module.
            for (var index = 0; index < 8; index++)
            {
                modules[8, size - 1 - index] = Bit(format, index);
            }

            for (var index = 8; index < 15; index++)
            {
                modules[size - 15 + index, 8] = Bit(format, index);
            }
        }

        private void DrawVersion()
        {
            if (version < 7)
            {
                return;
            }

            // The 6-bit version and a 12-bit remainder make 18 bits.
            var remainder = version << 12;

            for (var index = 5; index >= 0; index--)
            {
                if (((remainder >> (index + 12)) & 1) == 1)
                {
                    remainder ^= VersionGenerator << index;
                }
            }

            var bits = (version << 12) | remainder;

            for (var index = 0; index < 18; index++)
            {
                var dark = Bit(bits, index);
                // Bit i goes to row i / 3 in the top-right block, and is transposed in the
                // bottom-left one.
                modules[index / 3, size - 11 + (index % 3)] = dark;
                modules[size - 11 + (index % 3), index / 3] = dark;
            }
        }

        private static bool Bit(int value, int index)
        {
            return ((value >> index) & 1) == 1;
        }
    }
}
