using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;
using Miletec.Features.Settings.Account;
using Miletec.Features.Settings.Language;
using Miletec.Features.Settings.RemoteControl;
using Miletec.Features.Settings.SignIn;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings;

/// <summary>
/// Registers the Settings workspace section and the view models of its groups:
/// account, sign-in, remote control and language.
/// </summary>
public sealed class SettingsModule : IFeatureModule
{
    /// <summary>
    /// The key of the Settings workspace section.
    /// </summary>
    public const string SectionKey = "settings";

    /// <inheritdoc />
    public string FeatureName => "Settings";

    /// <inheritdoc />
    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddSingleton<ISettingsDialogs, SettingsDialogs>();
        services.TryAddSingleton<AccountSettingsViewModel>();
        services.TryAddSingleton<SignInSettingsViewModel>();
        services.TryAddSingleton<RemoteControlSettingsViewModel>();
        services.TryAddSingleton<AppLanguageViewModel>();
        services.TryAddSingleton<LanguageSettingsViewModel>();
        services.TryAddSingleton<SettingsViewModel>();

        services.AddSingleton(provider => new WorkspaceSection(
            SectionKey,
            Text.Get("Nav_Settings"),
            50,
            () => provider.GetRequiredService<SettingsViewModel>(),
            false,
            "\uE713"));
    }
}
