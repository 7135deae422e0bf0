/*
 * Registers the song screen's view models, dialogs and editor factory in the dependency-injection
 * container, then adds a workspace section keyed "songs". The TryAdd calls leave any earlier
 * registration of the same service in place. The section itself is always appended with
 * AddSingleton.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.Workspace;
using Miletec.Features.Songs.Detail;
using Miletec.Features.Songs.Editor;
using Miletec.Features.Songs.Library;
using Miletec.Features.Songs.Playlists;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Songs;

/// <summary>
/// 곡 기능 모듈.
/// </summary>
public sealed class SongsModule : IFeatureModule
{
    public const string SectionKey = "songs";

    public string FeatureName => "Songs";

    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddSingleton<SongLibraryViewModel>();
        services.TryAddSingleton<PlaylistsViewModel>();
        services.TryAddSingleton<SongDetailViewModel>();
        services.TryAddSingleton<SongsViewModel>();

        // 편집기는 한 번 쓰고 버리는 것이라 임시(Transient)로 둔다.
        services.TryAddTransient<SongEditorViewModel>();
        services.TryAddSingleton<ISongDialogs, SongDialogs>();

        // 편집기가 필요할 때마다 새 인스턴스를 만들어 주는 팩터리.
        services.TryAddSingleton<Func<SongEditorViewModel>>(p => p.GetRequiredService<SongEditorViewModel>);

        // The section receives a delegate rather than an instance, so SongsViewModel and its
        // dependency graph are built only when the delegate is first invoked; after that, the
        // singleton registration returns the same object.
        services.AddSingleton<WorkspaceSection>(provider => new WorkspaceSection(
            SectionKey,
            Text.Get("Nav_Song"),
            10,
            () => provider.GetRequiredService<SongsViewModel>(),
            false,
            "\uE8D6"));
    }
}
