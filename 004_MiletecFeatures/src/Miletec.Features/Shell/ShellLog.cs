/*
 * Declares the Shell's log entries as partial methods whose bodies the LoggerMessage source
 * generator writes, each with a fixed event id from 2000 to 2005 and a level. Callers pass their
 * logger and the message arguments, and the names in braces become the structured fields of each
 * entry.
 */
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Shell;

/// <summary>
/// The Shell's source-generated log messages.
/// </summary>
internal static partial class ShellLog
{
    [LoggerMessage(
        EventId = 2000,
        Level = LogLevel.Information,
        Message = "Navigation bar composed with {itemCount} sections.")]
    public static partial void NavigationComposed(ILogger logger, int itemCount);

    [LoggerMessage(
        EventId = 2001,
        Level = LogLevel.Information,
        Message = "Section {sectionKey} opened.")]
    public static partial void SectionOpened(ILogger logger, string sectionKey);

    [LoggerMessage(
        EventId = 2002,
        Level = LogLevel.Debug,
        Message = "Section {sectionKey} view model created.")]
    public static partial void SectionCreated(ILogger logger, string sectionKey);

    /// <summary>
    /// ShellViewModel also writes this entry for an unknown overlay key, so the field can hold
    /// either kind of key.
    /// </summary>
    [LoggerMessage(
        EventId = 2003,
        Level = LogLevel.Warning,
        Message = "Navigation to unknown section {sectionKey} was refused.")]
    public static partial void UnknownSectionRequested(ILogger logger, string sectionKey);

    [LoggerMessage(
        EventId = 2004,
        Level = LogLevel.Information,
        Message = "Overlay {overlayKey} opened.")]
    public static partial void OverlayOpened(ILogger logger, string overlayKey);

    /// <summary>
    /// Written after the dialog has answered, so confirmed holds the dialog's result.
    /// </summary>
    [LoggerMessage(
        EventId = 2005,
        Level = LogLevel.Information,
        Message = "Closing Miletec was asked about with {liveScreenCount} screen(s) going out; confirmed: {confirmed}.")]
    public static partial void CloseAsked(ILogger logger, int liveScreenCount, bool confirmed);
}
