using System.Collections.Generic;
using Miletec.Core.Screens;

namespace Miletec.Core.Output;

/// <summary>
/// Everything one output window needs to know about one screen: its canvas and
/// the widgets on it, together with where each of those sits on the canvas.
///
/// This is the boundary between composition and rendering. Widgets are laid
/// out on a canvas the size of the real screen, so a window must ask for
/// exactly that: resizing the canvas on the renderer instead would move every
/// lower third without moving the scene that positioned it.
///
/// Pure data on purpose, so "is the widget I was about to add the same as the
/// one already showing?" is a value comparison, and testing that does not have
/// to open a window on a desktop to answer it.
/// </summary>
public sealed record OutputScene(
    int CanvasWidth,
    int CanvasHeight,
    IReadOnlyList<OutputWidget> Widgets,
    bool Transparent = false,
    string AudioDevice = "",
    bool MediaAudio = false,
    string Meter = "")
{
    public static OutputScene Empty { get; } = new(1920, 1080, []);
}
