using Microsoft.Extensions.Logging;

namespace Miletec.Features.Welcome;

/// <summary>
/// The home page's own lines.
///
/// There is no identifier at all in these: a name read, a clock ticking,
/// the page opening. These lines hold times and whether something went
/// well — a name is never among them.
/// </summary>
internal static partial class WelcomeLog
{
    /// <summary>The home page opened.</summary>
    [LoggerMessage(
        EventId = 2100,
        Level = LogLevel.Information,
        Message = "Welcome surface initialised at {startedAtUtc}.")]
    public static partial void Initialised(ILogger logger, DateTimeOffset startedAtUtc);

    /// <summary>
    /// The one reading the church's name takes failed, so the page shows no
    /// name at all — rather than a stopped clock, or a bare line where the
    /// name might have been.
    /// </summary>
    [LoggerMessage(
        EventId = 2101,
        Level = LogLevel.Information,
        Message = "The home page could not read the church's name ({code}); it shows none.")]
    public static partial void ChurchNameUnavailable(ILogger logger, string code);

    /// <summary>The home page lost its footing while being shown.</summary>
    [LoggerMessage(
        EventId = 2102,
        Level = LogLevel.Warning,
        Message = "The home page failed while being shown.")]
    public static partial void ShownFailed(ILogger logger, Exception exception);
}
