/*
 * Adds the status view model, the Shell view model and the Shell window as singletons, each only
 * when its type has no registration yet.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;

namespace Miletec.Features.Shell;

/// <summary>
/// Registers the Shell's view models and window.
/// </summary>
public sealed class ShellModule : IFeatureModule
{
    public string FeatureName => "Shell";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddSingleton<SystemStatusViewModel>();
        // As a singleton, every consumer shares one Shell and one cache of section view models.
        services.TryAddSingleton<ShellViewModel>();
        services.TryAddSingleton<ShellWindow>();
    }
}
