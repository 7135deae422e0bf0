using Microsoft.Extensions.Logging;

namespace Miletec.App.Hosting;

/// <summary>
/// The journal's words, fixed in one place.
///
/// Each entry is a source-generated logger method: it checks
/// <c>IsEnabled</c> first, so nothing is formatted when the level is off.
///
/// The event ids number by range: the start-up path is below 1100, and
/// failures are 1100 and above.
/// </summary>
internal static partial class AppLog
{
    #region 1000-1099 · the start-up path

    /// <summary>"Miletec 1.2.3 starting."</summary>
    [LoggerMessage(EventId = 1000, Level = LogLevel.Information,
        Message = "{application} {version} starting.")]
    public static partial void Starting(ILogger logger, string application, string version);

    /// <summary>"Composed 12 feature modules: ….Bible, ….Presentation, ….Controllers, …"</summary>
    [LoggerMessage(EventId = 1001, Level = LogLevel.Information,
        Message = "Composed {moduleCount} feature modules: {modules}.")]
    public static partial void Composed(ILogger logger, int moduleCount, string modules);

    /// <summary>"Shell window shown."</summary>
    [LoggerMessage(EventId = 1002, Level = LogLevel.Information,
        Message = "Shell window shown.")]
    public static partial void ShellShown(ILogger logger);

    /// <summary>"Miletec shutting down with code 0."</summary>
    [LoggerMessage(EventId = 1003, Level = LogLevel.Information,
        Message = "{application} shutting down with code {exitCode}.")]
    public static partial void ShuttingDown(ILogger logger, string application, int exitCode);

    /// <summary>"Closed at the sign-in screen; nothing else was opened."</summary>
    [LoggerMessage(EventId = 1004, Level = LogLevel.Information,
        Message = "Closed at the sign-in screen; nothing else was opened.")]
    public static partial void SignInAbandoned(ILogger logger);

    /// <summary>"Start-up is taking a while; showing the waiting window."</summary>
    [LoggerMessage(EventId = 1005, Level = LogLevel.Information,
        Message = "Start-up is taking a while; showing the waiting window.")]
    public static partial void StartingSlowly(ILogger logger);

    /// <summary>
    /// A restart could not put the remote control back, and why.
    /// </summary>
    [LoggerMessage(EventId = 1009, Level = LogLevel.Warning,
        Message = "The remote control was left on but did not come back after the restart: {reason}.")]
    public static partial void RemoteNotRestored(ILogger logger, string reason);

    /// <summary>The restore failed with an exception, not a refusal.</summary>
    [LoggerMessage(EventId = 1010, Level = LogLevel.Error,
        Message = "The remote control failed while coming back after the restart.")]
    public static partial void RemoteRestoreFailed(ILogger logger, System.Exception exception);

    /// <summary>"Restarting: a new Miletec was started, and this one is closing."</summary>
    [LoggerMessage(EventId = 1011, Level = LogLevel.Information,
        Message = "Restarting: a new Miletec was started, and this one is closing.")]
    public static partial void Restarting(ILogger logger);

    /// <summary>
    /// The new copy did not start, so nothing closed.
    /// </summary>
    [LoggerMessage(EventId = 1012, Level = LogLevel.Error,
        Message = "Miletec could not start a new copy of itself; nothing was closed.")]
    public static partial void RestartFailed(ILogger logger, System.Exception exception);

    /// <summary>"Miletec's own words are shown in English."</summary>
    [LoggerMessage(EventId = 1013, Level = LogLevel.Information,
        Message = "Miletec's own words are shown in {language}.")]
    public static partial void ShownIn(ILogger logger, string language);

    /// <summary>
    /// The starter screens were not created, and why.
    /// </summary>
    [LoggerMessage(EventId = 1014, Level = LogLevel.Warning,
        Message = "The ready-made screens were not created: {code}. Screens can still be added by hand.")]
    public static partial void StartersRefused(ILogger logger, string code);

    /// <summary>
    /// Creating the starter screens threw.
    /// </summary>
    [LoggerMessage(EventId = 1015, Level = LogLevel.Error,
        Message = "Creating the ready-made screens failed. Screens can still be added by hand.")]
    public static partial void StartersFailed(ILogger logger, System.Exception exception);

    /// <summary>"Developer build: the account settings come from an appsettings.json beside the executable, not the built-in ones."</summary>
    [LoggerMessage(EventId = 1016, Level = LogLevel.Warning,
        Message = "Developer build: the account settings come from an appsettings.json beside the executable, not the built-in ones.")]
    public static partial void SettingsOverridden(ILogger logger);

    /// <summary>
    /// Reading the language did not return in time, so Miletec starts in English.
    /// </summary>
    [LoggerMessage(EventId = 1017, Level = LogLevel.Warning,
        Message = "The language setting was not read in time; Miletec starts in English.")]
    public static partial void LanguageReadSlow(ILogger logger);

    /// <summary>
    /// The library was not opened; the operator is told why and Miletec closes.
    /// </summary>
    [LoggerMessage(EventId = 1018, Level = LogLevel.Critical,
        Message = "The library was not opened ({code}); the operator is shown why, and Miletec closes.")]
    public static partial void LibraryRefused(ILogger logger, string code);

    /// <summary>
    /// Developer build: this run uses a throwaway library and sends nothing
    /// to a display or the network.
    /// </summary>
    [LoggerMessage(EventId = 1019, Level = LogLevel.Warning,
        Message = "Developer build: this run uses a throwaway library for testing, not the church's own, and nothing goes out to a display or the network.")]
    public static partial void ThrowawayLibrary(ILogger logger);
    #endregion

    #region 1100-1199 · failures

    /// <summary>"Unhandled exception on the UI thread."</summary>
    [LoggerMessage(EventId = 1100, Level = LogLevel.Error,
        Message = "Unhandled exception on the UI thread.")]
    public static partial void UiThreadFailure(ILogger logger, System.Exception exception);

    /// <summary>A background-thread failure; <c>isTerminating</c> is whether the host is about to go down with it.</summary>
    [LoggerMessage(EventId = 1101, Level = LogLevel.Critical,
        Message = "Unhandled exception on a background thread. Terminating: {isTerminating}.")]
    public static partial void BackgroundThreadFailure(ILogger logger, System.Exception exception, bool isTerminating);

    /// <summary>"Unobserved task exception."</summary>
    [LoggerMessage(EventId = 1102, Level = LogLevel.Error,
        Message = "Unobserved task exception.")]
    public static partial void UnobservedTaskFailure(ILogger logger, System.Exception exception);

    /// <summary>
    /// The same failure is repeating; further repeats within a minute are
    /// counted rather than written.
    /// </summary>
    [LoggerMessage(EventId = 1103, Level = LogLevel.Warning,
        Message = "The same {kind} is repeating; until a minute has passed, further repeats are counted rather than written.")]
    public static partial void FailureRepeating(ILogger logger, string kind);

    /// <summary>
    /// How many repeats were counted without being written out.
    /// </summary>
    [LoggerMessage(EventId = 1104, Level = LogLevel.Warning,
        Message = "Before this, the same failure repeated {count} more times without being written out.")]
    public static partial void FailureRepeated(ILogger logger, int count);

    /// <summary>
    /// A start-up failure, and whether the shell was already on screen.
    /// </summary>
    [LoggerMessage(EventId = 1105, Level = LogLevel.Critical,
        Message = "Starting failed. Shell already on screen: {shellIsUp}; without it Miletec says so and closes.")]
    public static partial void StartupFailed(ILogger logger, System.Exception exception, bool shellIsUp);
    #endregion
}
