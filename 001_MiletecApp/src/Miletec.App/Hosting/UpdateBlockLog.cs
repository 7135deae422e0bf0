using Microsoft.Extensions.Logging;

namespace Miletec.App.Hosting;

/// <summary>
/// Why the update check refused to let this build continue.
/// </summary>
internal static partial class UpdateBlockLog
{
    /// <summary>"Refusing to open: Miletec 1.9.32 was published more than ten days ago and this computer is still behind."</summary>
    [LoggerMessage(EventId = 1007, Level = LogLevel.Warning,
        Message = "Refusing to open: Miletec {version} was published more than ten days ago and this computer is still behind.")]
    public static partial void Blocked(ILogger logger, string version);
}
