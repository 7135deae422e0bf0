/*
 * Registers the sign-in view model and the sign-in and starting windows as the Account feature's
 * services.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;

namespace Miletec.Features.Account;

/// <summary>
/// Contributes the account sign-in flow and its login window.
/// </summary>
public sealed class AccountModule : IFeatureModule
{
    public string FeatureName => "Account";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Transient gives each resolve a fresh instance; TryAdd keeps any registration already
        // made for that type.
        services.TryAddTransient<SignInViewModel>();
        services.TryAddTransient<SignInWindow>();
        services.TryAddTransient<StartingWindow>();
    }
}
