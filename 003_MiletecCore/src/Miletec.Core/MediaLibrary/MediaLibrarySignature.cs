namespace Miletec.Core.MediaLibrary;

/// <summary>
/// Recognises what a file really holds from its first bytes, so the extension
/// is not simply believed — images, video, and songs.
/// </summary>
/// <remarks>
/// <para>
/// Still images and video are recognised by the background signature check;
/// songs are recognised here.
/// </para>
/// <para>
/// The song half checks that the bytes are MP3, with the extension not trusted.
/// MP3 starts with either an ID3v2 tag or a frame sync — a sync the test
/// accepts only as a plausible frame header, so a <c>.mp3</c> that is really
/// plain text is refused.
/// </para>
/// </remarks>
public static class MediaLibrarySignature
{
    /// <summary>Bytes read before the decision — enough for the longest signature
    /// in either medium, and small enough to read with one call.</summary>
    public const int HeaderBytes = 16;

    /// <summary>
    /// What the header says the file holds, or <c>null</c> when it does not say —
    /// the gate every import refuses on.
    /// </summary>
    /// <remarks>
    /// The still-image and video decision routes through <see cref="Backgrounds.MediaSignature.Detect"/>;
    /// only what that does not recognise is tested for audio.
    /// </remarks>
    public static MediaKind? Detect(ReadOnlySpan<byte> header)
    {
        switch (Backgrounds.MediaSignature.Detect(header))
        {
            case Backgrounds.BackgroundKind.Image:
                return MediaKind.Image;
            case Backgrounds.BackgroundKind.Video:
                return MediaKind.Video;
        }

        // Audio is tested only after image and video, so a header those recognise is never
        // reported as a song.
        return IsMpeg(header) ? MediaKind.Audio : null;
    }

    /// <summary>
    /// Whether the header matches the medium the extension claimed.
    /// </summary>
    /// <remarks>
    /// An unrecognised header matches nothing — refused rather than played on
    /// an assumption.
    /// </remarks>
    public static bool Matches(ReadOnlySpan<byte> header, MediaKind claimed)
    {
        return Detect(header) == claimed;
    }

    /// <summary>
    /// Whether the header carries an MPEG audio frame — an ID3v2 tag or a frame
    /// sync.
    /// </summary>
    /// <remarks>
    /// The sync test asks for eleven ones, a version that is not reserved (01),
    /// a layer that is not reserved (00, which is also how an AAC ADTS header
    /// reads on the same sync), a bitrate index that is not the invalid 1111,
    /// and a sample rate that is not reserved (11).
    /// </remarks>
    private static bool IsMpeg(ReadOnlySpan<byte> bytes)
    {
        // Every test below reads up to the fourth byte, and indexing a shorter span would throw,
        // so short headers are refused here.
        if (bytes.Length < 4)
        {
            return false;
        }

        // ID3 — the tag most stored songs carry (49 44 33).
        if (bytes[0] == 0x49 && bytes[1] == 0x44 && bytes[2] == 0x33 && bytes[3] != 0xFF)
        {
            return true;
        }

        // Eleven sync bits are the whole first byte plus the top three bits of the second;
        // anything short of that is not a frame.
        if (bytes[0] != 0xFF || (bytes[1] & 0xE0) != 0xE0)
        {
            return false;
        }

        // For a common header FF FB, the second byte 1111 1011 gives version 11 (MPEG-1) and layer
        // 01 (Layer III), so both pass.
        var version = (bytes[1] >> 3) & 0x3;
        var layer = (bytes[1] >> 1) & 0x3;
        // The third byte holds the bitrate index in its high nibble and the sample-rate index in
        // the next two bits.
        var bitrate = (bytes[2] >> 4) & 0xF;
        var samplerate = (bytes[2] >> 2) & 0x3;

        return version != 0b01 && layer != 0b00 && bitrate != 0b1111 && samplerate != 0b11;
    }
}
