using Miletec.Core.Primitives;

namespace Miletec.Core.Remote;

/// <summary>
/// A snapshot of the remote-control server, for the host window to publish.
/// A record rather than a bare string so the window shows a link *and* its
/// key, and says what stopped us when it could not start.
/// </summary>
/// <param name="IsRunning">Whether the listener is accepting connections.</param>
/// <param name="Url">What the browser opens - the host and the port.</param>
/// <param name="Key">The shared key, as typed, or empty when there is none.</param>
/// <param name="ExpiresAt">
/// When the session ends, or the default value while nothing is paired.
/// </param>
/// <param name="DeviceCount">How many devices are paired now.</param>
/// <param name="Problem">Why it is stopped, and whose problem it is.</param>
public sealed record RemoteStatus(
    bool IsRunning,
    string Url,
    string Key,
    DateTimeOffset ExpiresAt,
    int DeviceCount,
    Error Problem)
{
    /// <summary>The status of a server that is not running and has no problem to report.</summary>
    public static readonly RemoteStatus Stopped =
        new(false, string.Empty, string.Empty, default, 0, Error.None);
}
