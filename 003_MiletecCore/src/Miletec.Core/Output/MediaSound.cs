using Miletec.Core.Screens;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miletec.Core.Output;

/// <summary>
/// The rules a clip's sound follows.
/// </summary>
public static class MediaSound
{
    /// <summary>
    /// Whether the canvas holds an unmuted media widget.
    /// </summary>
    public static bool Plays(IEnumerable<ScreenWidget> widgets)
    {
        ArgumentNullException.ThrowIfNull(widgets);
        return widgets.Any(c => WidgetCatalog.IsMedia(c.Kind) && c.MediaAudio);
    }

    /// <summary>
    /// Whether the canvas's own NDI-out carries its media widget's sound: an NDI-out asks for it
    /// and no media widget on the canvas is muted.
    /// </summary>
    public static bool Sends(IEnumerable<ScreenWidget> widgets)
    {
        ArgumentNullException.ThrowIfNull(widgets);
        // Copied once because the widgets are walked twice below, so a lazy sequence is read only
        // once.
        IReadOnlyList<ScreenWidget> drawn = new List<ScreenWidget>(widgets);

        // A canvas with no media widget still sends when its NDI-out asks, since the second test
        // only fails on a muted media widget.
        return drawn.Any(c =>
                   c.Kind == WidgetKind.NdiOutput && c.NdiMediaAudio) &&
               !drawn.Any(c => WidgetCatalog.IsMedia(c.Kind) && !c.MediaAudio);
    }

    /// <summary>
    /// Whether any screen lets its clip into the room.
    /// </summary>
    public static bool HeardInRoom(IEnumerable<IEnumerable<ScreenWidget>> screens)
    {
        ArgumentNullException.ThrowIfNull(screens);
        // No screens means false.
        return screens.Any(Plays);
    }

    /// <summary>
    /// The meter key a canvas's <b>input</b> reads on — the screen's own key when it has an
    /// enabled NDI-out or plays no clip; otherwise a fixed key.
    /// </summary>
    public static string MeterKey(long screenId, IEnumerable<ScreenWidget> widgets)
    {
        ArgumentNullException.ThrowIfNull(widgets);
        IReadOnlyList<ScreenWidget> drawn = new List<ScreenWidget>(widgets);

        // An enabled NDI-out keeps the screen's own key even while a clip plays.
        return drawn.Any(c =>
                   c.Kind == WidgetKind.NdiOutput && c.NdiEnabled) || !Plays(drawn)
            ? MeterKeys.Screen(screenId)
            : MeterKeys.Media;
    }
}
