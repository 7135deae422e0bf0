using Miletec.Core.Abstractions;
using Miletec.Features.Account;
using Miletec.Features.Backgrounds;
using Miletec.Features.Bible;
using Miletec.Features.Media;
using Miletec.Features.Screens;
using Miletec.Features.Settings;
using Miletec.Features.Shared;
using Miletec.Features.Shell;
using Miletec.Features.Songs;
using Miletec.Features.Welcome;
using System.Collections.Generic;
using System.Linq;

namespace Miletec.App.Composition;

/// <summary>
/// The ONLY place that names a feature module. Modules register in this order, so a module may
/// rely on what registered before it.
/// </summary>
internal static class FeatureCatalog
{
    public static IReadOnlyList<IFeatureModule> Modules { get; } =
    [
        new SharedModule(),
        new AccountModule(),
        new ShellModule(),
        new WelcomeModule(),
        new SongsModule(),
        new BibleModule(),
        new MediaModule(),
        new ScreensModule(),
        new BackgroundsModule(),
        new SettingsModule(),
    ];

    public static string Names { get; } = string.Join(", ", Modules.Select(module => module.FeatureName));
}
