/*
 * Registers the background library's view model, its file dialog service and its workspace overlay
 * entry with the dependency-injection container.
 */
using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Backgrounds;

/// <summary>The plugin that registers Miletec's background library.</summary>
public sealed class BackgroundsModule : IFeatureModule
{
    /// <summary>The stable identifier of this feature's workspace overlay.</summary>
    public const string OverlayKey = "backgrounds";

    public string FeatureName => "Backgrounds";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd keeps any earlier registration of these services, so a host can register its own
        // in their place.
        services.TryAddSingleton<BackgroundsViewModel>();
        services.TryAddSingleton<IBackgroundDialogs, BackgroundDialogs>();

        // The overlay title is read through Text when this singleton is first resolved, and each
        // createViewModel call returns the one shared view model.
        services.AddSingleton(provider => new WorkspaceOverlay(
            OverlayKey,
            Text.Get("Nav_Backgrounds"),
            order: 10,
            createViewModel: () => provider.GetRequiredService<BackgroundsViewModel>(),
            glyph: "\uE91B"));
    }
}
