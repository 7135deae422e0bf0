#nullable enable

namespace Miletec.Infrastructure;

using System;

using Microsoft.Extensions.Logging;

using Miletec.Core.Capture;

/// <summary>Interop logger messages.</summary>
internal static partial class InteropLogMessages
{
    /// <summary>Logs a display arrangement read failure.</summary>
    [LoggerMessage(EventId = 1350, Level = LogLevel.Warning,
        Message = "Reading the display arrangement failed with code {errorCode}.")]
    public static partial void ReadArrangementFailed(ILogger logger, int errorCode);

    /// <summary>Logs an unexpected display arrangement read failure.</summary>
    [LoggerMessage(EventId = 1351, Level = LogLevel.Error,
        Message = "The display arrangement could not be read.")]
    public static partial void ArrangementUnreadable(ILogger logger, Exception exception);

    /// <summary>Logs a refused output call.</summary>
    [LoggerMessage(EventId = 1360, Level = LogLevel.Warning,
        Message = "The output renderer refused {call} with code {code}.")]
    public static partial void RendererRefused(ILogger logger, string call, int code);

    /// <summary>Logs that the output renderer could not be loaded.</summary>
    [LoggerMessage(EventId = 1361, Level = LogLevel.Error,
        Message = "The output renderer could not be loaded; nothing will be sent to the displays.")]
    public static partial void RendererLoadFailed(ILogger logger, Exception exception);

    /// <summary>Logs an unexpected output renderer fault.</summary>
    [LoggerMessage(EventId = 1362, Level = LogLevel.Error,
        Message = "The output renderer failed.")]
    public static partial void RendererFailed(ILogger logger, Exception exception);

    /// <summary>Logs NDI availability at startup.</summary>
    [LoggerMessage(EventId = 1363, Level = LogLevel.Information,
        Message = "NDI is available from {source}; screens will be announced on the network.")]
    public static partial void NdiAvailable(ILogger logger, string source);

    /// <summary>Logs that no NDI runtime is installed.</summary>
    [LoggerMessage(EventId = 1364, Level = LogLevel.Information,
        Message = "The NDI runtime is not installed, so no screen is announced on the network. Install the NDI Tools or the NDI Runtime to enable it.")]
    public static partial void NdiRuntimeMissing(ILogger logger);

    /// <summary>Logs what each capture pass listed.</summary>
    [LoggerMessage(EventId = 1370, Level = LogLevel.Debug,
        Message = "{kind} capture: {count} device(s) attached.")]
    public static partial void CaptureDevicesAttached(
        ILogger logger, CaptureKind kind, int count);

    /// <summary>Logs a failed capture device request.</summary>
    [LoggerMessage(EventId = 1371, Level = LogLevel.Warning,
        Message = "The attached capture devices could not be listed.")]
    public static partial void CaptureListFailed(ILogger logger, Exception exception);

    /// <summary>Logs that the media player opened a file.</summary>
    [LoggerMessage(EventId = 1372, Level = LogLevel.Information,
        Message = "The media player opened file number {generation}.")]
    public static partial void MediaFileOpened(ILogger logger, long generation);

    /// <summary>Logs a refused DLL search narrowing.</summary>
    [LoggerMessage(EventId = 1365, Level = LogLevel.Warning,
        Message = "Windows refused to narrow where this process loads DLLs from; the default search stays in place.")]
    public static partial void DllSearchNarrowingRefused(ILogger logger);
}
