using Miletec.Core.Screens;

namespace Miletec.Core.Output;

/// <summary>Drives the output screens and streams.</summary>
public interface IOutputController : IDisposable
{
    event EventHandler? Changed;

    bool IsEnabled { get; }

    int LiveCount { get; }

    bool CanStream { get; }

    int StreamCount { get; }

    IReadOnlyList<OutputScreen> Screens { get; }

    /// <summary>Whether a screen being driven carries a widget of this kind.</summary>
    bool IsPlaced(WidgetKind kind);

    void SetSending(long screenId, bool sending);

    void Enable();

    void Disable();

    /// <summary>Brings the outputs in line with the screens and displays.</summary>
    Task SyncAsync(CancellationToken cancellationToken);
}
