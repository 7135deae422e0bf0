/*
 * Registers the Screens feature's three view models as container singletons and adds a workspace
 * section for it. The section builds its view model on demand by resolving ScreensViewModel, so
 * every call returns that same singleton instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;
using Miletec.Features.Screens.Canvas;
using Miletec.Features.Screens.Widgets;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens;

public sealed class ScreensModule : IFeatureModule
{
    public const string SectionKey = "screens";
    public string FeatureName => "Screens";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd keeps any earlier registration of these types, so a prior registration takes
        // precedence.
        services.TryAddSingleton<ScreenCanvasViewModel>();
        services.TryAddSingleton<WidgetsViewModel>();
        services.TryAddSingleton<ScreensViewModel>();

        // Plain AddSingleton appends, so each Register call adds another section.
        services.AddSingleton(provider => new WorkspaceSection(
            key: SectionKey,
            title: Text.Get("Nav_Screens"),
            order: 40,
            createViewModel: () => provider.GetRequiredService<ScreensViewModel>(),
            false,
            "\uE7F4"));
    }
}
