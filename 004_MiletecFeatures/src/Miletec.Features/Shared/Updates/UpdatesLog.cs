/*
 * Declares source-generated log entries for UpdateWatch; each has a fixed event id, level and
 * message template, and its arguments fill the named placeholders.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Shared.Updates;

/// <summary>
/// Log entries for
/// <see cref="UpdateWatch"/>.<para>Only what matters is saved: not that the check was
/// started.</para>
/// </summary>
internal static partial class UpdatesLog
{
    /// <summary>
    /// Written only when a check moves the standing to Due; days is UpdateStanding.DaysLeft at the
    /// clock's current time.
    /// </summary>
    [LoggerMessage(
        EventId = 2710,
        Level = LogLevel.Information,
        Message = "Miletec {version} is available; {days} days left to install it.")]
    public static partial void UpdateDue(
        ILogger logger, string version, int days);

    /// <summary>
    /// Written when a check moves the standing to Overdue; the ten days is fixed in the text and
    /// comes from no argument.
    /// </summary>
    [LoggerMessage(
        EventId = 2711,
        Level = LogLevel.Warning,
        Message = "Miletec {version} was published more than ten days ago and this computer is still behind.")]
    public static partial void UpdateOverdue(ILogger logger, string version);

    /// <summary>
    /// The exception goes to the logger as the entry's exception, not a placeholder, so its details
    /// are kept.
    /// </summary>
    [LoggerMessage(
        EventId = 2712,
        Level = LogLevel.Information,
        Message = "The check for a newer version did not complete.")]
    public static partial void CheckFailed(ILogger logger, Exception exception);

    [LoggerMessage(
        EventId = 2713,
        Level = LogLevel.Warning,
        Message = "Refusing to open: this computer is more than ten days behind Miletec {version}.")]
    public static partial void Blocked(ILogger logger, string version);
}
