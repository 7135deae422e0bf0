/*
 * Declares logging entry points for the Settings feature. The logging source generator writes each
 * method's body from its attribute, so a call writes that attribute's fixed event id, level and
 * message through the ILogger passed in.
 */
using Microsoft.Extensions.Logging;
using Miletec.Core.Settings;

namespace Miletec.Features.Settings;

/// <summary>Source-generated logger entry points for the Settings feature.</summary>
internal static partial class SettingsLog
{
    /// <summary>
    /// The asset value fills the {asset} placeholder, so the logged text says which brand picture
    /// changed.
    /// </summary>
    [LoggerMessage(
        EventId = 2514,
        Level = LogLevel.Information,
        Message = "The {asset} was changed.")]
    public static partial void BrandPictureChanged(ILogger logger, BrandAsset asset);

    /// <summary>
    /// The exception is attached to the entry as its exception, not written into the message text.
    /// </summary>
    [LoggerMessage(
        EventId = 2515,
        Level = LogLevel.Error,
        Message = "A settings operation failed.")]
    public static partial void SettingsFailed(ILogger logger, Exception exception);

    [LoggerMessage(
        EventId = 2516,
        Level = LogLevel.Information,
        Message = "The remote control was switched on.")]
    public static partial void RemoteStarted(ILogger logger);

    [LoggerMessage(
        EventId = 2517,
        Level = LogLevel.Information,
        Message = "The remote control was switched off.")]
    public static partial void RemoteStopped(ILogger logger);

    /// <summary>
    /// The event ids are not in declaration order: 2507 and 2508 sit below 2517. A new entry's id
    /// must be checked against all of them.
    /// </summary>
    [LoggerMessage(
        EventId = 2507,
        Level = LogLevel.Information,
        Message = "The Tanglish table was changed.")]
    public static partial void TanglishSaved(ILogger logger);

    [LoggerMessage(
        EventId = 2508,
        Level = LogLevel.Information,
        Message = "The Tanglish table was reset to the default.")]
    public static partial void TanglishReset(ILogger logger);

    [LoggerMessage(
        EventId = 2513,
        Level = LogLevel.Information,
        Message = "Miletec is restarting to show {language}.")]
    public static partial void RestartingForLanguage(ILogger logger, string language);
}
