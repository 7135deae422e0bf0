using Miletec.Core.Primitives;

namespace Miletec.Core.Remote;

/// <summary>The phone remote's server.</summary>
public interface IRemoteControlHost
{
    event EventHandler? Changed;

    RemoteStatus Status { get; }

    Task<Result> StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    /// <summary>Replaces the pairing key, signing every phone out.</summary>
    void NewKey();
}
