using System.Collections.ObjectModel;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Playback;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// One display's contribution to the room: the composition moving to
/// that screen, already mapped onto it so the canvas is the whole
/// monitor and no widget can be lost off an edge.
///
/// The content the widgets show is decided in <see cref="OutputWidgetViewModel.Apply(Miletec.Core.Live.LiveContent)"/>,
/// which both the operator's preview and what the screen receives use,
/// reading this screen's composition over the current content: the old
/// presenter preview showed every song's lyrics whatever the screen said.
/// </summary>
public sealed class OutputTileViewModel
{
    public long ScreenId { get; }
    public string Name { get; }
    public double CanvasWidth { get; }
    public double CanvasHeight { get; }

    public ObservableCollection<OutputWidgetViewModel> Widgets { get; } = new();

    /// <summary>
    /// The screen's meter, built from its meter key. It sits outside the
    /// composition and is not a widget.
    /// </summary>
    public MeterViewModel Meter { get; }

    public OutputTileViewModel(
        long screenId,
        string name,
        int canvasWidth,
        int canvasHeight,
        string meterKey)
    {
        ScreenId = screenId;
        Name = name ?? throw new ArgumentNullException(nameof(name));
        CanvasWidth = canvasWidth;
        CanvasHeight = canvasHeight;
        Meter = new MeterViewModel(meterKey);
    }

    public override string ToString() => Name;
}
