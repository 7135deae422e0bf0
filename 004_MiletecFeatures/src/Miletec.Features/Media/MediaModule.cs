using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Core.Workspace;
using Miletec.Features.Media.Categories;
using Miletec.Features.Media.Library;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Media;

/// <summary>
/// Media management: the categories tree and the search field on one
/// side, the library of the selected category — or of a search — on the other.
/// Posters come from the library's own files and from video still frames.
/// </summary>
public sealed class MediaModule : IFeatureModule
{
    /// <summary>The workspace section key.</summary>
    public const string SectionKey = "media";

    /// <inheritdoc />
    public string FeatureName => "Media";

    /// <inheritdoc />
    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd leaves any earlier registration in place, so a host that registers its own
        // dialogs keeps them.
        services.TryAddSingleton<IMediaDialogs, MediaDialogs>();
        // One poster source, built from the library files and the video stills, is shared by every
        // page.
        services.TryAddSingleton(provider => new MediaPosters(
            provider.GetRequiredService<IMediaLibraryFiles>(),
            provider.GetRequiredService<IVideoStills>()));

        // Transient, so each resolution gets a fresh view model with its own state.
        services.TryAddTransient<MediaCategoriesViewModel>();
        services.TryAddTransient<MediaLibraryViewModel>();
        services.TryAddTransient<MediaViewModel>();

        // AddSingleton, not TryAdd: every module adds its own section. The factory resolves the
        // transient page only when the section asks for it.
        services.AddSingleton(provider => new WorkspaceSection(
            SectionKey,
            Text.Get("Nav_Media"),
            30,
            () => provider.GetRequiredService<MediaViewModel>(),
            false,
            "\uE714")); // Video
    }
}
