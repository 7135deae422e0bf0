/*
 * Registers the Bible feature: two singleton view models and a workspace section whose content is
 * resolved from the container only when the section calls its factory.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;
using Miletec.Features.Bible.Browser;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Bible;

/// <summary>The Bible feature — its view models and its workspace section
/// (<see cref="SectionKey"/>).</summary>
public sealed class BibleModule : IFeatureModule
{
    /// <summary>The key of the Bible workspace section.</summary>
    public const string SectionKey = "bible";

    public string FeatureName => "Bible";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd keeps any earlier registration of these types instead of replacing it.
        services.TryAddSingleton<BibleBrowserViewModel>();
        services.TryAddSingleton<BibleViewModel>();
        // Plain AddSingleton, so this section is added alongside other registered workspace
        // sections.
        services.AddSingleton<WorkspaceSection>(provider => new WorkspaceSection(
            SectionKey,
            Text.Get("Nav_Bible"),
            20,
            () => provider.GetRequiredService<BibleViewModel>(),
            isDefault: false,
            glyph: "\uE736"));
    }
}
