using System.Globalization;

namespace Miletec.Core.Output;

/// <summary>The meter keys: the media bin's, and one per screen.</summary>
public static class MeterKeys
{
    /// <summary>What the media bin pulses while its clip is playing.</summary>
    public const string Media = "media";

    /// <summary>A screen's own meter key.</summary>
    public static string Screen(long screenId) => string.Create(
        CultureInfo.InvariantCulture, $"screen:{screenId}");
}
