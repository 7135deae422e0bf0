using System.Buffers.Binary;

namespace Miletec.Core.Settings;

/// <summary>
/// Reads image dimensions from header bytes alone, without decoding pixel data.
/// PNG, BMP and WebP carry their dimensions in their first few bytes. GIF and JPEG
/// are walked one block at a time through the read callback, and the number of hops
/// is bounded.
/// </summary>
public static class ImageHeader
{
    /// <summary>Bytes buffered before measuring.</summary>
    public const int HeaderBytes = 65_536;

    //  GIF chains variable-length blocks between the screen descriptor and the first
    //  image; each skip can be 255 bytes. This caps the hops so a comment-block flood
    //  finds the descriptor or gives up - it cannot read unbounded away offset.
    private const int GifMaxBlockSkips = 4096;

    /// <summary>Recognised by its leading magic bytes, never by extension.</summary>
    public static ImageFormat FormatOf(ReadOnlySpan<byte> header)
    {
        // Order does not matter: each format's magic differs in its first byte, so at most one
        // test can match.
        if (header.Length >= 8 && header[..8].SequenceEqual(PngSignature)) return ImageFormat.Png;
        if (header.Length >= 3 && header[0] == 0xFF && header[1] == 0xD8 && header[2] == 0xFF) return ImageFormat.Jpeg;
        // Two bytes are enough to call it BMP, so a short file starting "BM" reaches MeasureBmp,
        // which still needs 26 bytes.
        if (header.Length >= 2 && header[0] == (byte)'B' && header[1] == (byte)'M') return ImageFormat.Bmp;
        if (header.Length >= 6 && (header[..6].SequenceEqual("GIF87a"u8) || header[..6].SequenceEqual("GIF89a"u8))) return ImageFormat.Gif;
        // Bytes 4 to 7 are the RIFF size and are not checked; only the form type at 8 to 11 marks
        // WebP.
        if (header.Length >= 12 && header[..4].SequenceEqual("RIFF"u8) && header[8..12].SequenceEqual("WEBP"u8))
            return ImageFormat.WebP;
        return ImageFormat.Unknown;
    }

    private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    /// <summary>The format a file extension promises. Trusted only once the bytes agree.</summary>
    public static ImageFormat FormatOfExtension(string? extension) => extension?.ToLowerInvariant() switch
    {
        ".png" => ImageFormat.Png,
        ".jpg" or ".jpeg" => ImageFormat.Jpeg,
        ".bmp" => ImageFormat.Bmp,
        ".gif" => ImageFormat.Gif,
        ".webp" => ImageFormat.WebP,
        _ => ImageFormat.Unknown
    };

    /// <summary>
    /// Measures bytes already held in memory. For callers that hold the bytes in
    /// hand - tests, chiefly - and have no use for the streaming overload below.
    /// </summary>
    public static bool TryReadSize(ReadOnlySpan<byte> header, out int width, out int height)
    {
        // A span cannot be captured by the lambda, so the bytes are copied into an array the
        // callback reads from.
        byte[] bytes = header.ToArray();
        return TryMeasure(new ImageBytes((offset, span) => ReadAt(bytes, offset, span)),
            bytes.Length, out width, out height);
    }

    /// <summary>
    /// Reads the dims out of one of the five formats. False for anything else, for a
    /// torn header, for a size that is not positive, and for a stream that ends before
    /// the dims it promised arrive.
    /// </summary>
    public static bool TryMeasure(ImageBytes read, long length, out int width, out int height)
    {
        ArgumentNullException.ThrowIfNull(read);
        width = 0;
        height = 0;

        //  One buffer of at most HeaderBytes; the GIF and JPEG walks read through
        //  stack spans of their own.
        var buffer = new byte[Math.Clamp(length, 0L, HeaderBytes)];
        // A zero or negative length reads nothing, so the format is Unknown and the call returns
        // false.
        int got = buffer.Length == 0 ? 0 : read(0, buffer);
        // The callback's count is clamped, so a negative count or one larger than the buffer
        // cannot widen the span.
        ReadOnlySpan<byte> span = buffer.AsSpan(0, Math.Clamp(got, 0, buffer.Length));

        // GIF and JPEG get the callback rather than the span, because their dims can lie past the
        // first HeaderBytes.
        bool measured = FormatOf(span) switch
        {
            ImageFormat.Png => MeasurePng(span, out width, out height),
            ImageFormat.Bmp => MeasureBmp(span, out width, out height),
            ImageFormat.WebP => MeasureWebP(span, out width, out height),
            ImageFormat.Gif => MeasureGif(read, length, out width, out height),
            ImageFormat.Jpeg => MeasureJpeg(read, length, out width, out height),
            _ => false
        };

        // One check for every format. A PNG width with its top bit set reads as negative and is
        // refused here.
        if (!measured || width <= 0 || height <= 0)
        {
            width = 0;
            height = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Whether a measured size is past what the app will carry: either side over
    /// <paramref name="maxSide"/>, or an area over <paramref name="maxPixels"/>. One
    /// home for the rule, so callers never spell it out again.
    /// </summary>
    public static bool IsTooLarge(int width, int height, int maxSide, long maxPixels) =>
        width > maxSide || height > maxSide || (long)width * height > maxPixels;

    /// <summary>
    /// PNG. IHDR is mandatory and always the first chunk. Width and height are the
    /// first eight bytes of the data.
    /// </summary>
    private static bool MeasurePng(ReadOnlySpan<byte> b, out int width, out int height)
    {
        width = 0;
        height = 0;
        //  8 signature + 4 length + 4 type + 8 dims.
        if (b.Length < 24 || !b.Slice(12, 4).SequenceEqual("IHDR"u8))
            return false;

        // Read as signed, so a stored value over int.MaxValue comes out negative and fails the
        // check in TryMeasure.
        width = BinaryPrimitives.ReadInt32BigEndian(b[16..20]);
        height = BinaryPrimitives.ReadInt32BigEndian(b[20..24]);
        return true;
    }

    /// <summary>
    /// BMP. BITMAPCOREHEADER stores its dims as UInt16; every other info-header
    /// variant opens with a signed Int32. A negative height is a top-down bitmap,
    /// not a smaller one.
    /// </summary>
    private static bool MeasureBmp(ReadOnlySpan<byte> b, out int width, out int height)
    {
        width = 0;
        height = 0;
        if (b.Length < 26)
            return false;

        // The info header's size follows the 14-byte file header, and that size says which variant
        // this is.
        uint headerSize = BinaryPrimitives.ReadUInt32LittleEndian(b[14..18]);
        if (headerSize == 12)
        {
            width = BinaryPrimitives.ReadUInt16LittleEndian(b[18..20]);
            height = BinaryPrimitives.ReadUInt16LittleEndian(b[20..22]);
            return true;
        }

        // Widened to long first, because Math.Abs(int.MinValue) throws. As a long it is
        // 2147483648, which the next test refuses.
        long w = Math.Abs((long)BinaryPrimitives.ReadInt32LittleEndian(b[18..22]));
        long h = Math.Abs((long)BinaryPrimitives.ReadInt32LittleEndian(b[22..26]));
        if (w > int.MaxValue || h > int.MaxValue)
            return false;

        width = (int)w;
        height = (int)h;
        return true;
    }

    /// <summary>
    /// WebP has three bitstream layouts, each with its own dims at its own offset.
    /// </summary>
    private static bool MeasureWebP(ReadOnlySpan<byte> b, out int width, out int height)
    {
        width = 0;
        height = 0;
        if (b.Length < 30)
            return false;

        ReadOnlySpan<byte> kind = b.Slice(12, 4);
        // Chunk data starts after the 12-byte RIFF header plus 4 type and 4 size bytes. The
        // 30-byte minimum leaves chunk[0..9] readable.
        ReadOnlySpan<byte> chunk = b[20..];

        if (kind.SequenceEqual("VP8 "u8))
        {
            //  3-byte frame tag, then the 9D 01 2A sync code, then 14-bit dims.
            if (chunk[3] != 0x9D || chunk[4] != 0x01 || chunk[5] != 0x2A)
                return false;
            // Only the low 14 bits are the size, so each side is at most 16383.
            width = BinaryPrimitives.ReadUInt16LittleEndian(chunk.Slice(6, 2)) & 0x3FFF;
            height = BinaryPrimitives.ReadUInt16LittleEndian(chunk.Slice(8, 2)) & 0x3FFF;
            return true;
        }

        if (kind.SequenceEqual("VP8L"u8))
        {
            if (chunk[0] != 0x2F)
                return false;
            uint bits = BinaryPrimitives.ReadUInt32LittleEndian(chunk.Slice(1, 4));
            // Both sides are stored minus one in 14 bits: width in bits 0 to 13, height in bits 14
            // to 27. A stored 0 means 1.
            width = (int)(bits & 0x3FFF) + 1;
            height = (int)((bits >> 14) & 0x3FFF) + 1;
            return true;
        }

        if (kind.SequenceEqual("VP8X"u8))
        {
            // 24-bit sides stored minus one, after the 4 flag bytes, so each side is at most
            // 16777216.
            width = (chunk[4] | chunk[5] << 8 | chunk[6] << 16) + 1;
            height = (chunk[7] | chunk[8] << 8 | chunk[9] << 16) + 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// GIF. The logical screen descriptor comes first; extension blocks after it are
    /// skipped, and the canvas is whichever is larger of the screen and the extent of
    /// the first image descriptor.
    /// </summary>
    private static bool MeasureGif(ImageBytes read, long length, out int width, out int height)
    {
        width = 0;
        height = 0;

        //  One 10-byte stack span serves every read below.
        Span<byte> word = stackalloc byte[10];
        if (ReadAt(read, 0, word[..10], length) < 10)
            return false;

        int screenW = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(6, 2));
        int screenH = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(8, 2));

        // Byte 10 holds the packed flags. The 13 is the 6-byte signature plus the 7-byte screen
        // descriptor.
        if (ReadAt(read, 10, word[..1], length) < 1)
            return false;
        long offset = 13;

        //  Global colour table: 2^(N+1) RGB triples.
        if ((word[0] & 0x80) != 0)
            offset += 3L << ((word[0] & 0x07) + 1);

        //  Bounded, because every extension block between here and the descriptor is
        //  skipped one length-prefixed chunk at a time.
        for (int hops = 0; hops < GifMaxBlockSkips; hops++)
        {
            if (ReadAt(read, offset, word[..1], length) < 1)
                return false;

            byte block = word[0];
            if (block == 0x2C)
            {
                if (ReadAt(read, offset + 1, word[..8], length) < 8)
                    return false;
                int left = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(0, 2));
                int top = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(2, 2));
                int frameW = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(4, 2));
                int frameH = BinaryPrimitives.ReadUInt16LittleEndian(word.Slice(6, 2));

                // Offset plus extent can pass 65535, for example 65535 + 65535 = 131070, and still
                // fits in int.
                width = Math.Max(screenW, Math.Max(frameW, left + frameW));
                height = Math.Max(screenH, Math.Max(frameH, top + frameH));
                return true;
            }

            if (block == 0x21)
            {
                //  Extension introducer, its label, then length-prefixed data
                //  sub-blocks running to the zero terminator.
                offset += 2;
                for (; ; )
                {
                    // Sub-blocks use the same counter as the outer loop, so all hops together stay
                    // under GifMaxBlockSkips.
                    if (++hops >= GifMaxBlockSkips || ReadAt(read, offset, word[..1], length) < 1)
                        return false;
                    if (word[0] == 0) { offset++; break; }
                    offset += 1 + word[0];
                }
                continue;
            }

            return false;  // Not a recognised block. The stream is corrupt.
        }

        return false;
    }

    /// <summary>
    /// JPEG carries no dimensions in a fixed place, so the marker segments are walked
    /// until a start-of-frame appears. Huffman and arithmetic tables share markers in
    /// C0..CF with the frame headers; C4, C8 and CC are the only ones that are not frames.
    /// </summary>
    private static bool MeasureJpeg(ImageBytes read, long length, out int width, out int height)
    {
        width = 0;
        height = 0;

        //  One stack span, reused for every segment header.
        Span<byte> word = stackalloc byte[9];
        // Skips the FF D8 start marker that FormatOf has already matched.
        long offset = 2;
        for (int hops = 0; hops < 4096 && offset + 4 <= length; hops++)
        {
            // Near the end of the stream fewer than 9 bytes come back, so each use below checks
            // got first.
            int got = ReadAt(read, offset, word, length);
            if (got < 2 || word[0] != 0xFF)
                return false;

            byte marker = word[1];
            // On FF FF, step one byte so the second FF is read as the start of the marker.
            if (marker == 0xFF) { offset++; continue; }      // Fill byte.
            if (marker == 0x01 || marker == 0xD8 || marker is >= 0xD0 and <= 0xD7)
            { offset += 2; continue; }             // No segment length.

            if (got < 4)
                return false;
            int segment = BinaryPrimitives.ReadUInt16BigEndian(word.Slice(2, 2));
            // The length counts its own two bytes. Less than 2 would make the walk stall or go
            // backward.
            if (segment < 2)
                return false;

            bool frame = marker is >= 0xC0 and <= 0xCF && marker is not 0xC4 and not 0xC8 and not 0xCC;
            if (frame)
            {
                if (got < 9)
                    return false;
                // After the length comes a 1-byte precision, then height before width.
                height = BinaryPrimitives.ReadUInt16BigEndian(word.Slice(5, 2));
                width = BinaryPrimitives.ReadUInt16BigEndian(word.Slice(7, 2));
                return true;
            }

            if (marker == 0xDA)          // Start of scan. No frame header came first.
                return false;

            // Two marker bytes plus the segment, which includes its length field. A length of 16
            // moves the offset 18.
            offset += 2 + segment;
        }
        return false;
    }

    private static int ReadAt(ImageBytes read, long offset, Span<byte> span, long length)
    {
        if (offset < 0 || offset >= length)
            return 0;

        // The window is cut to the bytes left before length, so the callback is never asked past
        // the end. The cast holds because the window is no longer than span.
        var window = span[..(int)Math.Min(span.Length, length - offset)];
        return Math.Clamp(read(offset, window), 0, window.Length);
    }

    //  Copies from a buffer already held in memory, for `TryReadSize`.
    private static int ReadAt(byte[] source, long offset, Span<byte> span)
    {
        if (offset < 0 || offset >= source.Length)
            return 0;

        int count = (int)Math.Min(span.Length, source.Length - offset);
        source.AsSpan((int)offset, count).CopyTo(span);
        return count;
    }
}
