/*
 * Declares the log calls for the account flow as partial methods whose bodies the logging source
 * generator writes from each LoggerMessage attribute. Each attribute fixes one event id, in a
 * block from 2600 to 2613, a level and a message template. A template placeholder such as {days}
 * takes the argument with the same name, and an Exception parameter is attached to the entry
 * rather than written into the text. AccountUpkeep and ChurchDetails call these methods directly
 * with their own loggers.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// Source-generated log calls for the account flow.
/// </summary>
/// <remarks>
/// The generated form is cheap when the level is off and safe from any thread. Nothing logged names
/// a person (<c>Architecture.md</c>, section 8.5) — only a count of days or minutes.
/// </remarks>
internal static partial class AccountsLog
{
    /// <summary>
    /// The days argument fills {days} by name, so renaming the parameter means renaming the
    /// placeholder too.
    /// </summary>
    [LoggerMessage(EventId = 2600, Level = LogLevel.Information, Message = "Running on the offline grace period; {days} days left before Miletec must reach the internet.")]
    public static partial void RunningOffline(ILogger logger, int days);

    [LoggerMessage(EventId = 2601, Level = LogLevel.Information, Message = "Signed in.")]
    public static partial void SignedIn(ILogger logger);

    [LoggerMessage(EventId = 2602, Level = LogLevel.Information, Message = "Signed out.")]
    public static partial void SignedOut(ILogger logger);

    /// <summary>
    /// The exception is kept on the entry at Error level, so its stack trace reaches any sink that
    /// records exceptions.
    /// </summary>
    [LoggerMessage(EventId = 2603, Level = LogLevel.Error, Message = "The sign-in screen failed.")]
    public static partial void SignInFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2604, Level = LogLevel.Warning, Message = "The list of computers using this account could not be read.")]
    public static partial void DevicesFailed(ILogger logger, Exception exception);

    /// <summary>
    /// AccountUpkeep.Start passes the interval's TotalMinutes cast to int, which truncates: a
    /// 90-second interval logs 1.
    /// </summary>
    [LoggerMessage(EventId = 2605, Level = LogLevel.Information, Message = "Checking the account every {minutes} minutes while Miletec is open.")]
    public static partial void UpkeepStarted(ILogger logger, int minutes);

    [LoggerMessage(EventId = 2606, Level = LogLevel.Information, Message = "The account was checked again; the offline grace period starts from now.")]
    public static partial void Reverified(ILogger logger);

    [LoggerMessage(EventId = 2607, Level = LogLevel.Warning, Message = "Supabase refused this account while Miletec was running. Nothing on screen is interrupted; the next start will ask for a sign-in.")]
    public static partial void RefusedWhileRunning(ILogger logger);

    /// <summary>
    /// AccountUpkeep's tick can call this on every interval while starting the checks keeps
    /// failing.
    /// </summary>
    [LoggerMessage(EventId = 2608, Level = LogLevel.Information, Message = "The periodic account check did not complete.")]
    public static partial void RefreshFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2609, Level = LogLevel.Warning, Message = "The sign-in could not be saved on this computer, so the next start will ask for it again.")]
    public static partial void SessionNotPersisted(ILogger logger);

    /// <summary>
    /// ChurchDetails logs this only when nobody is signed in and a name was still cached, so
    /// repeated account changes after sign-out log it once.
    /// </summary>
    [LoggerMessage(EventId = 2610, Level = LogLevel.Information, Message = "The church name was dropped because nobody is signed in.")]
    public static partial void ChurchNameForgotten(ILogger logger);

    [LoggerMessage(EventId = 2611, Level = LogLevel.Warning, Message = "Windows would not open a browser for the update download.")]
    public static partial void BrowserRefused(ILogger logger);

    [LoggerMessage(EventId = 2612, Level = LogLevel.Error, Message = "Bringing back the stored sign-in failed unexpectedly. Read as Supabase not answering, so the offline grace period decides.")]
    public static partial void RestoreFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2613, Level = LogLevel.Error, Message = "The sign-in request failed unexpectedly.")]
    public static partial void SignInRequestFailed(ILogger logger, Exception exception);
}
