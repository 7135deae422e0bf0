using Miletec.Core.Bible;

namespace Miletec.Infrastructure.Bible;

/// <summary>Resolves where each bundled Bible's database lives and how to verify it.</summary>
/// <remarks>
/// Each file sits in <c>Bibles/</c> under the given base directory.
/// </remarks>
public static class BibleSources
{
    /// <summary>The shared folder for baked Bible databases, beneath the base directory.</summary>
    public const string DirectoryName = "Bibles";

    /// <summary>File name of the Tamil Bible source.</summary>
    public const string TamilBsiFileName = "tamil-bsi.db";

    /// <summary>Expected SHA-256 (lower hex) of <see cref="TamilBsiFileName"/>, to prevent drift.</summary>
    public const string TamilBsiSha256 = "ac5f8ae43195d9b2c8a0a7cf0ed1107313b4236f08f6dfbc491482c06fa5fb66";

    /// <summary>File name of the Hindi (Hindustani) Bible source.</summary>
    public const string HindiOvFileName = "hindi-ov.db";

    /// <summary>Expected SHA-256 (lower hex) of <see cref="HindiOvFileName"/>, to prevent drift.</summary>
    public const string HindiOvSha256 = "3731f2249a33118431bb6052f6aca9b68cb57bd6ecbe4ab11e8c6a0af296f9b3";

    /// <summary>File name of the Telugu Bible source.</summary>
    public const string TeluguOvFileName = "telugu-ov.db";

    /// <summary>Expected SHA-256 (lower hex) of <see cref="TeluguOvFileName"/>, to prevent drift.</summary>
    public const string TeluguOvSha256 = "2e229f54e2c2983cba11dd85b7049045b383376be3b1d86351a3ec16b839d1c1";

    /// <summary>File name of the Malayalam Bible source.</summary>
    public const string MalayalamOvFileName = "malayalam-ov.db";

    /// <summary>Expected SHA-256 (lower hex) of <see cref="MalayalamOvFileName"/>, to prevent drift.</summary>
    public const string MalayalamOvSha256 = "0b3b70ba53ab3264fffe19eb809d08683d9dd4a2e4d18ad0526436f70151310f";

    /// <summary>The Tamil (BSI) source rooted at <paramref name="baseDirectory"/>.</summary>
    public static BibleSource TamilBsi(string baseDirectory) =>
        At(baseDirectory, BibleTranslation.TamilBsi, TamilBsiFileName, TamilBsiSha256);

    /// <summary>Every source the app knows about, whether or not its file is present.</summary>
    /// <remarks>Order defines precedence: the first installed source is the startup fallback.</remarks>
    public static IReadOnlyList<BibleSource> All(string baseDirectory) =>
    [
        TamilBsi(baseDirectory),
        At(baseDirectory, BibleTranslation.HindiOv, HindiOvFileName, HindiOvSha256),
        At(baseDirectory, BibleTranslation.TeluguOv, TeluguOvFileName, TeluguOvSha256),
        At(baseDirectory, BibleTranslation.MalayalamOv, MalayalamOvFileName, MalayalamOvSha256),
    ];

    /// <summary>The sources whose files are present on disk, in precedence order.</summary>
    public static IReadOnlyList<BibleSource> Installed(string baseDirectory)
    {
        IReadOnlyList<BibleSource> all = All(baseDirectory);
        BibleSource[] installed = [.. all.Where(source => File.Exists(source.Path))];
        return installed.Length == 0 ? [all[0]] : installed;
    }

    private static BibleSource At(
        string baseDirectory,
        BibleTranslation translation,
        string fileName,
        string sha256
    ) => new(translation, Path.Combine(baseDirectory, DirectoryName, fileName), sha256);
}
