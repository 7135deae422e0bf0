/*
 * Declares how screen widgets are stored. AddAsync and RemoveAsync find a widget by its screen and
 * kind. Each Save call changes one group of settings on a widget found by its id. Every write
 * returns a Result, and AddAsync's Result carries the new widget's id, which the Save calls then
 * take.
 */
using Miletec.Core.Backgrounds;
using Miletec.Core.Output;
using Miletec.Core.Primitives;

namespace Miletec.Core.Screens;

/// <summary>The widgets of the screens.</summary>
public interface IScreenWidgetRepository
{
    Task<Result<long>> AddAsync(long screenId, WidgetKind kind, WidgetRect bounds, CancellationToken cancellationToken);

    /// <summary>
    /// Removal names a widget kind on a screen rather than a widget id.
    /// </summary>
    Task<Result> RemoveAsync(long screenId, WidgetKind kind, CancellationToken cancellationToken);

    Task<Result> SaveBoundsAsync(long widgetId, WidgetRect bounds, CancellationToken cancellationToken);

    Task<Result> SaveStyleAsync(long widgetId, WidgetStyle style, CancellationToken cancellationToken);

    Task<Result> SaveBackgroundAsync(long widgetId, bool usesBackground, BackgroundFit fit, CancellationToken cancellationToken);

    Task<Result> SaveNdiQualityAsync(long widgetId, NdiQuality quality, CancellationToken cancellationToken);

    Task<Result> SaveNdiEnabledAsync(long widgetId, bool enabled, CancellationToken cancellationToken);

    /// <summary>
    /// The camera's video and audio devices, their two switches and the fit are all saved in one
    /// call.
    /// </summary>
    Task<Result> SaveCameraAsync(long widgetId, string videoDevice, string audioDevice, bool video, bool audio, BackgroundFit fit, CancellationToken cancellationToken);

    Task<Result> SaveNdiTransparentAsync(long widgetId, bool transparent, CancellationToken cancellationToken);

    Task<Result> SaveNdiMediaAudioAsync(long widgetId, bool carried, CancellationToken cancellationToken);

    Task<Result> SaveMediaAudioAsync(long widgetId, bool heard, CancellationToken cancellationToken);

    /// <summary>
    /// Lists a screen's widgets by screen id, not by widget id.
    /// </summary>
    Task<IReadOnlyList<ScreenWidget>> ListAsync(long screenId, CancellationToken cancellationToken);
}
