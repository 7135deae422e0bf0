/*
 * Gives the account, licensing and Supabase connection code fixed, structured log messages through
 * the Microsoft.Extensions.Logging source generator, which writes the bodies of these partial
 * methods. Each placeholder in a message template is filled from the method parameter of the same
 * name, so renaming either side breaks that binding. Callers pass their own logger, and the class
 * holds no state of its own. Event IDs are explicit and not in source order, so read the whole
 * list before choosing a new one.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Miletec.Infrastructure;

/// <summary>
/// Named messages for the account-and-licensing story.
/// </summary>
internal static partial class AuthLog
{
    [LoggerMessage(EventId = 1200, Level = LogLevel.Warning,
        Message = "Signing in is not available: {reason}")]
    public static partial void LogSignInUnavailable(ILogger log, string reason);

    /// <summary>
    /// The step and reason are free text chosen by the caller, so the same event covers failures at
    /// any stage of talking to Supabase.
    /// </summary>
    [LoggerMessage(EventId = 1201, Level = LogLevel.Information,
        Message = "Supabase could not be reached during {step}: {reason}.")]
    public static partial void LogSupabaseUnreachable(ILogger log, string step, string reason);

    /// <summary>
    /// The two flags appear in the message as True or False. The verdict is the caller's own
    /// conclusion, not something computed here, so the log records both the evidence and how it was
    /// judged.
    /// </summary>
    [LoggerMessage(EventId = 1210, Level = LogLevel.Warning,
        Message = "The secure connection was answered by a certificate issued by {issuer}; for this address: {matchesHost}; trusted by this computer: {isTrusted}. Reading it as {verdict}.")]
    public static partial void LogUntrustedCertificate(ILogger log, string issuer, bool matchesHost,
        bool isTrusted, string verdict);

    [LoggerMessage(EventId = 1211, Level = LogLevel.Warning,
        Message = "The secure connection was cut off before anything identified itself. Reading it as {verdict}.")]
    public static partial void LogConnectionCutOff(ILogger log, string verdict);

    /// <summary>
    /// Unlike its neighbours this is logged at Debug, so it is dropped wherever the minimum level
    /// is higher.
    /// </summary>
    [LoggerMessage(EventId = 1212, Level = LogLevel.Debug,
        Message = "Looking at the secure connection ended with {reason}.")]
    public static partial void LogConnectionInspectionEnded(ILogger log, string reason);

    /// <summary>
    /// Kind names the sort of failure, for example an exception type name, rather than carrying the
    /// exception itself.
    /// </summary>
    [LoggerMessage(EventId = 1214, Level = LogLevel.Warning,
        Message = "The certificate that answered could not be read ({kind}). Reading it as a refused connection.")]
    public static partial void LogCertificateUnreadable(ILogger log, string kind);

    [LoggerMessage(EventId = 1215, Level = LogLevel.Warning,
        Message = "Looking into why the secure connection was refused failed ({kind}). Reading it as a refused connection.")]
    public static partial void LogRefusalInspectionFailed(ILogger log, string kind);

    [LoggerMessage(EventId = 1202, Level = LogLevel.Warning,
        Message = "Supabase answered {step} with something unexpected.")]
    public static partial void LogUnexpectedResponse(ILogger log, string step);

    [LoggerMessage(EventId = 1203, Level = LogLevel.Information,
        Message = "This computer holds one of the account's device slots.")]
    public static partial void LogDeviceSlotHeld(ILogger log);

    [LoggerMessage(EventId = 1204, Level = LogLevel.Warning,
        Message = "Refused: the account's device slots are both in use.")]
    public static partial void LogDeviceSlotsFull(ILogger log);

    /// <summary>
    /// Status is written as a plain number. The question in the text is fixed wording and does not
    /// change with the status.
    /// </summary>
    [LoggerMessage(EventId = 1205, Level = LogLevel.Error,
        Message = "Claiming a device slot failed with status {status}. Has the Supabase schema been applied?")]
    public static partial void LogSlotClaimFailed(ILogger log, int status);

    /// <summary>
    /// No template placeholder matches the exception parameter, so the generator attaches it as the
    /// entry's exception, and its details reach the log sink without appearing in the message.
    /// </summary>
    [LoggerMessage(EventId = 1206, Level = LogLevel.Information,
        Message = "The stored sign-in could not be read; signing in again.")]
    public static partial void LogStoredSignInUnreadable(ILogger log, Exception ex);

    /// <summary>
    /// The exception is handled the same way as in the stored sign-in message above.
    /// </summary>
    [LoggerMessage(EventId = 1207, Level = LogLevel.Warning,
        Message = "The sign-in could not be stored; it will not survive a restart.")]
    public static partial void LogSignInNotStored(ILogger log, Exception ex);

    /// <summary>
    /// Days is logged exactly as the caller passes it, with no rounding or range check here.
    /// </summary>
    [LoggerMessage(EventId = 1208, Level = LogLevel.Information,
        Message = "Running on the offline grace period; {days} days left.")]
    public static partial void LogOfflineGraceDaysLeft(ILogger log, int days);

    [LoggerMessage(EventId = 1209, Level = LogLevel.Information, Message = "Signed in.")]
    public static partial void LogSignedIn(ILogger log);

    [LoggerMessage(EventId = 1216, Level = LogLevel.Information, Message = "Signed out.")]
    public static partial void LogSignedOut(ILogger log);

    [LoggerMessage(EventId = 1217, Level = LogLevel.Information,
        Message = "Supabase returned a server fault; trying once more.")]
    public static partial void LogServerFault(ILogger log);

    [LoggerMessage(EventId = 1218, Level = LogLevel.Information,
        Message = "Could not open a connection to Supabase on attempt {attempt} ({reason}); trying again.")]
    public static partial void LogConnectionRetry(ILogger log, int attempt, string reason);

    /// <summary>
    /// Reports the attempt that finally succeeded. The wording tells readers that a slow first
    /// attempt is expected and is not a fault.
    /// </summary>
    [LoggerMessage(EventId = 1213, Level = LogLevel.Information,
        Message = "Reached Supabase on attempt {attempt}. The first attempt from a fresh start pays for proxy discovery, DNS and TLS, so this is expected rather than a fault.")]
    public static partial void LogFirstAttemptReached(ILogger log, int attempt);

    /// <summary>
    /// The raw refusal code is kept next to the reason it was mapped to, so a wrong mapping can be
    /// seen in the log.
    /// </summary>
    [LoggerMessage(EventId = 2510, Level = LogLevel.Warning,
        Message = "Supabase refused the sign-in. Its code was \"{code}\"; Miletec read that as {reason}.")]
    public static partial void LogSignInRefused(ILogger log, string code, string reason);

    [LoggerMessage(EventId = 2511, Level = LogLevel.Warning,
        Message = "The church name could not be reached; Supabase answered {status}.")]
    public static partial void LogLookupUnreachableStatus(ILogger log, int status);

    /// <summary>
    /// Unlike the status variant above, this has no number to report and is logged at Information
    /// rather than Warning.
    /// </summary>
    [LoggerMessage(EventId = 2512, Level = LogLevel.Information,
        Message = "The church name could not be reached; there was no connection.")]
    public static partial void LogLookupNoConnection(ILogger log);
}
