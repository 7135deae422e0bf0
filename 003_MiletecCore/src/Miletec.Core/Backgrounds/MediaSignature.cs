namespace Miletec.Core.Backgrounds;

/// <summary>
/// What a background file's own bytes say it is, compared with what its name claims.
/// </summary>
/// <remarks>
/// The extension is only a label, so a file named <c>loop.mp4</c> can hold anything. Checking the
/// bytes against the extension lets an import be refused when the two disagree.
/// </remarks>
public static class MediaSignature
{
    /// <summary>How many header bytes are read to recognise a file.</summary>
    public const int HeaderBytes = 16;

    /// <summary>What the bytes say the file is, or <c>null</c> when they are no format Miletec
    /// recognises.</summary>
    public static BackgroundKind? Detect(ReadOnlySpan<byte> header)
    {
        // Inputs under four bytes are never recognised, even when they begin with the two-byte
        // "BM" or the three-byte JPEG signature.
        if (header.Length < 4)
        {
            return null;
        }

        // Still images.
        if (StartsWith(header, [0xFF, 0xD8, 0xFF]))
        {
            return BackgroundKind.Image; // jpeg
        }

        if (StartsWith(header, [0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]))
        {
            return BackgroundKind.Image; // png
        }

        // Only the 87a and 89a versions count.
        if (StartsWith(header, [.. "GIF8"u8])
            && (StartsWith(header, [.. "GIF87a"u8]) || StartsWith(header, [.. "GIF89a"u8])))
        {
            return BackgroundKind.Image; // gif
        }

        if (StartsWith(header, [.. "BM"u8]))
        {
            return BackgroundKind.Image; // bmp
        }

        // WebP and AVI are both RIFF containers; the form type after the size is the difference.
        if (StartsWith(header, [.. "RIFF"u8]) && header.Length >= 12)
        {
            ReadOnlySpan<byte> formType = header.Slice(8, 4);
            if (formType.SequenceEqual("WEBP"u8))
            {
                return BackgroundKind.Image;
            }

            // Any other RIFF form, such as WAVE, is unrecognised. A RIFF header shorter than
            // twelve bytes skips this block and also ends up unrecognised.
            return formType.SequenceEqual("AVI "u8) ? BackgroundKind.Video : null;
        }

        // MP4, M4V and MOV all carry an ftyp box at the start.
        if (header.Length >= 8 && header.Slice(4, 4).SequenceEqual("ftyp"u8))
        {
            // The first four bytes are the box size, which varies, so only the type at offset four
            // is compared.
            return BackgroundKind.Video;
        }

        // Matroska and WebM share the EBML header.
        if (StartsWith(header, [0x1A, 0x45, 0xDF, 0xA3]))
        {
            return BackgroundKind.Video;
        }

        // ASF, which is WMV and WMA.
        if (StartsWith(header, [0x30, 0x26, 0xB2, 0x75]))
        {
            return BackgroundKind.Video;
        }

        // MPEG program and video streams.
        if (StartsWith(header, [0x00, 0x00, 0x01, 0xBA]) || StartsWith(header, [0x00, 0x00, 0x01, 0xB3]))
        {
            return BackgroundKind.Video;
        }

        return null;
    }

    /// <summary>Whether the bytes say the file is the kind the name claims.</summary>
    public static bool Matches(ReadOnlySpan<byte> header, BackgroundKind claimed)
    {
        // An unrecognised header never matches, so a file of unknown format is refused whatever it
        // claims.
        return Detect(header) is BackgroundKind kind && kind == claimed;
    }

    private static bool StartsWith(ReadOnlySpan<byte> value, byte[] signature)
    {
        // A span shorter than the signature is a mismatch rather than an out-of-range slice.
        return value.Length >= signature.Length && value[..signature.Length].SequenceEqual(signature);
    }
}
