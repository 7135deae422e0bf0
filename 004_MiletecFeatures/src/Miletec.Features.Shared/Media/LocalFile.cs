using Miletec.Core.Security;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// ONE ANSWER to "may this local file be read?". A path must be readable
/// by the import rules and carry no drive colon past its root; a URI must
/// be an absolute, non-UNC file URI.
/// </summary>
public static class LocalFile
{
    public static bool IsAllowed(string path)
        => ImportSource.IsReadablePath(path) && path.IndexOf(':', 2) < 0;

    public static bool IsAllowed(Uri? source)
        => source is { IsAbsoluteUri: true, IsFile: true, IsUnc: false }
           && IsAllowed(source.LocalPath);
}
