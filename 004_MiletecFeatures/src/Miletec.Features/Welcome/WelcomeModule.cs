using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;

using Text = Miletec.Features.Shared.Localization.Text;

namespace Miletec.Features.Welcome;

/// <summary>
/// A building's front door and its greeting. Open it and there a
/// member is expected, by name, with the time of day set down plainly
/// beside it; the other buildings — and everything Sunday has in them —
/// sit behind <c>Next</c>.
///
/// There is no service in this module: it asks the platform what the
/// building has set down for its church's name and the clock, and
/// writes nothing to either.
///
/// Its section stands at position 0, before every section that follows,
/// and is the one the workspace opens on.
/// </summary>
public sealed class WelcomeModule : IFeatureModule
{
    /// <summary>The stable name the section gives itself.</summary>
    public const string SectionKey = "home";

    /// <inheritdoc />
    public string FeatureName => nameof(Welcome);

    /// <inheritdoc />
    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd leaves any earlier registration of the view model in place. Transient, so each
        // resolve builds a fresh page.
        services.TryAddTransient<WelcomeViewModel>();

        // The section's title is read from Text when this singleton is first resolved, not at
        // registration. Position 0 puts it first, and the factory resolves a new view model
        // whenever the section builds its page.
        services.AddSingleton(provider => new WorkspaceSection(
            SectionKey,
            Text.Get("Nav_Home"),
            0,
            () => provider.GetRequiredService<WelcomeViewModel>(),
            true,
            "\uE80F" // &#xE80F; Home
        ));
    }
}
