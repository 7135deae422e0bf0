using Miletec.Core.Bible;

namespace Miletec.Infrastructure.Bible;

/// <summary>
/// A Bible's words on disk and the SHA-256 hash they must match; never changed after construction.
/// </summary>
/// <remarks>
/// An invalid hash spelling is a programming error, not bad input at a usage or network boundary:
/// a different hash is a different Bible, so the constructor refuses it instead of going on.
/// </remarks>
public sealed class BibleSource
{
    private readonly byte[] hash;

    /// <summary>The translation these words are, and the hash they must match, spelled as 64 hexadecimal digits.</summary>
    public BibleSource(BibleTranslation translation, string path, string sha256)
    {
        ArgumentNullException.ThrowIfNull(translation);
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentException.ThrowIfNullOrWhiteSpace(sha256);
        if (sha256.Length != 64 || !sha256.All(Uri.IsHexDigit))
        {
            throw new ArgumentException("sha256 is not 64 hexadecimal digits, and a hash that can be read that way cannot be the one that identifies a Bible.", nameof(sha256));
        }
        this.Translation = translation;
        this.Path = path;
        this.hash = Convert.FromHexString(sha256.ToUpperInvariant());
    }

    /// <summary>The translation the words are.</summary>
    public BibleTranslation Translation { get; }

    /// <summary>The file.</summary>
    public string Path { get; }

    /// <summary>What the file must hash to.</summary>
    internal ReadOnlySpan<byte> Hash => this.hash;

    /// <inheritdoc />
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} bible source", this.Translation.Code);
}
