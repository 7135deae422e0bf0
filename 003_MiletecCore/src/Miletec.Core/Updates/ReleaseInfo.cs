using System.Linq;
using Miletec.Core.Primitives;

namespace Miletec.Core.Updates;

/// <summary>
/// Where a release of Miletec has been published - the version that should be running, when it came
/// out, and where to get it. This is only what the published feed says and only what is shown back.
/// Honestly a value: the same arrangement as <see cref="LicenseCode"/>.
/// </summary>
/// <remarks>
/// Nothing here is trusted on the say-so of the feed. A later version can only ever move you to where you
/// <em>were heading anyway</em> - the download you reach is who answers when Internet is back, the
/// fingerprint on it says which sounded, and the feed does not decide whether the sound later is yours.
/// </remarks>
public sealed record ReleaseInfo(string Version, DateTimeOffset ReleasedUtc, string DownloadUrl, string Notes)
{
    /// <summary>The most of the notes that are shown - a notice on the door is not a changelog.</summary>
    public const int MaxNotesShown = 600;

    /// <summary>
    /// Hosts a release genuinely comes from. It is not long - a release is a page of our own, and GitHub,
    /// which is just as much "ours" in this sense, is where it is kept - so it is listed, not guessed at.
    /// </summary>
    /// <remarks>
    /// A feed can put <em>anything</em> it likes in <c>DownloadUrl</c>, and some of what it puts there does not
    /// need a human to be tricked: on Windows a link is <c>file://</c>, and Windows will open that itself, with no
    /// dialog and no warning. So the only addresses that leave this computer are kept to the ones that can be
    /// checked, named here, and everything else is refused. An address that is not there is not shown as a way to
    /// get it - it is simply not how Miletec comes to you.
    /// </remarks>
    public static IReadOnlyList<string> DownloadHosts { get; } = [ka.lg.R()];

    /// <summary>
    /// Usable means there is a current release to act on - a real version, and an address that is safe to show.
    /// Less than that and the caller has no update at all, exactly as when there is no feed.
    /// </summary>
    public bool IsUsable => VersionOrder.TryParse(Version, out _) && IsSafeDownload;

    /// <summary>
    /// Whether the download can be offered to you at all - it names a page we trust, over a secure link, and plainly.
    /// </summary>
    public bool IsSafeDownload => SafeAddress is not null;

    /// <summary>
    /// The address of the page you get - written out exactly as it is, always over the secure web, as one
    /// unbroken line (never the raw feed text).
    /// </summary>
    public string? DownloadAddress => SafeAddress?.AbsoluteUri;

    /// <summary>The version as the feed wrote it there - without the revision it was built at.</summary>
    public string VersionShown => VersionOrder.TryParse(Version, out var parsed) ? parsed.ToString() : string.Empty;

    /// <summary>The notes, as words - single spaced, no marking, and not writing that would speak up for itself.</summary>
    public string NotesShown
    {
        get
        {
            // Trimmed before measuring, so the limit applies to what is actually shown.
            var lines = VisibleText.Lines(Notes).Trim();
            if (lines.Length <= MaxNotesShown) return lines;
            // If character 600 would end on a high surrogate, the cut moves to 599 so a surrogate
            // pair is never split.
            var cut = char.IsHighSurrogate(lines[MaxNotesShown - 1]) ? MaxNotesShown - 1 : MaxNotesShown;
            return string.Concat(lines.AsSpan(0, cut), ka.lg.L());
        }
    }

    /// <summary>
    /// The web address <see cref="DownloadHosts"/> vouches for - secure, naming a host by its own form rather
    /// than by how a string happens to be spelled, and free of anything that could turn it into someone else's
    /// when it is read aloud. One rule, so a host that cannot be told apart can never be waved through as another.
    /// </summary>
    private Uri? SafeAddress
    {
        get
        {
            // Relative or unparseable addresses are refused before anything else is looked at.
            if (!Uri.TryCreate(DownloadUrl, UriKind.Absolute, out var address)) return null;
            // Only https passes, so file:, http and every other scheme are refused.
            if (address.Scheme != Uri.UriSchemeHttps) return null;

            // User names and odd ports, which make an address look like another site - "github.com" reads fine until it doesn't.
            if (address.UserInfo.Length != 0 || !address.IsDefaultPort) return null;

            // IdnHost compares the ASCII form, so a Unicode host that looks like a listed one does
            // not match it. Case is ignored.
            return DownloadHosts.Contains(address.IdnHost, StringComparer.OrdinalIgnoreCase) ? address : null;
        }
    }

    /// <summary>An empty notice: no release has been published, so there is nothing to say.</summary>
    public static ReleaseInfo? None => null;
}
