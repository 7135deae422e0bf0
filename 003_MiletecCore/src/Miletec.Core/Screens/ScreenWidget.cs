using Miletec.Core.Backgrounds;
using Miletec.Core.Output;

namespace Miletec.Core.Screens;

/// <summary>
/// One designed widget on a screen — a text overlay, a clock, an image or a video.
/// Placed by its bounds on the screen, with its own look, optional
/// background, network output settings and capture devices.
/// </summary>
public sealed record ScreenWidget(
    long Id,
    long ScreenId,
    WidgetKind Kind,
    WidgetRect Bounds,
    WidgetStyle Style,
    bool UsesBackground = false,
    BackgroundFit BackgroundFit = BackgroundFit.Crop,
    NdiQuality NdiQuality = NdiQuality.Auto,
    bool NdiEnabled = true,
    bool NdiTransparent = false,
    string CameraVideoDevice = "",
    string CameraAudioDevice = "",
    bool CameraVideo = true,
    bool CameraAudio = false,
    BackgroundFit CameraFit = BackgroundFit.Crop,
    bool NdiMediaAudio = true,
    bool MediaAudio = true)
{
    // The kind's display name, as the widget list shows it.
    public override string ToString() => WidgetCatalog.DisplayName(Kind);
}
