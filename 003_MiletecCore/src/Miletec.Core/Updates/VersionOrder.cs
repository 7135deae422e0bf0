using System.Diagnostics.CodeAnalysis;

namespace Miletec.Core.Updates;

/// <summary>
/// Reads a version as the feed and the program write it, and says which of two comes first - the
/// build tag after a '+' and the pre-release tag after a '-' are not part of the order.
/// </summary>
public static class VersionOrder
{
    /// <summary>The version in <paramref name="text"/>, or false when there is none to read.</summary>
    public static bool TryParse(string? text, [NotNullWhen(true)] out Version? version)
    {
        // The out value must be set on every path, including the early false return.
        version = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // "1.4.0-beta+7" becomes "1.4.0". Version.TryParse needs two to four numeric parts, so a
        // bare "1" is not read.
        var plain = text.Trim().Split('+')[0].Split('-')[0];
        return Version.TryParse(plain, out version);
    }

    /// <summary>Whether <paramref name="running"/> is older than <paramref name="published"/> - false when either cannot be read.</summary>
    public static bool IsBehind(string? running, string? published)
        => TryParse(running, out var current) && TryParse(published, out var latest) && current < latest;
}
