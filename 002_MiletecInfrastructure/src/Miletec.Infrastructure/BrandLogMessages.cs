/*
 * Declares log methods for storing brand assets and for brand pictures that are refused,
 * unreadable or left undeleted, with each partial body generated from its LoggerMessage attribute.
 */
using Microsoft.Extensions.Logging;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure;

internal static partial class BrandLogMessages
{
    [LoggerMessage(EventId = 1357, Level = LogLevel.Information,
        Message = "A new {asset} was stored.")]
    public static partial void LogAssetStored(ILogger logger, BrandAsset asset);

    [LoggerMessage(EventId = 1358, Level = LogLevel.Warning,
        Message = "A brand picture could not be read or copied.")]
    public static partial void LogBrandPictureReadFailed(ILogger logger, Exception exception);

    /// <summary>
    /// At Debug level, this is hidden under the usual Information filter; the failure only leaves
    /// an unreferenced file on disk.
    /// </summary>
    [LoggerMessage(EventId = 1359, Level = LogLevel.Debug,
        Message = "An old brand picture could not be deleted; it is no longer referenced.")]
    public static partial void LogOldBrandPictureDeleteFailed(ILogger logger, Exception exception);

    /// <summary>
    /// The reason is free text inserted as it is given.
    /// </summary>
    [LoggerMessage(EventId = 1355, Level = LogLevel.Warning,
        Message = "A brand picture was refused before it was opened: {reason}.")]
    public static partial void LogBrandPictureRefused(ILogger logger, string reason);
}
