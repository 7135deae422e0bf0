using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Remote;
using Miletec.Core.Screens;
using Miletec.Core.Updates;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Live;
using Miletec.Features.Shared.Media;
using Miletec.Features.Shared.Output;
using Miletec.Features.Shared.Playback;
using Miletec.Features.Shared.Remote;
using Miletec.Features.Shared.Updates;

namespace Miletec.Features.Shared;

/// <summary>
/// <para>Registers what every feature uses around the screen itself: the ledger of what is
/// showing, the account, its upkeep, its notice, and how the church is known.</para>
///
/// <para>This module holds only the services with no home of their own yet. As each feature
/// comes to Features (Library, Publishing, Schedule, the Output panel) it registers its own
/// module, and what is left here will be only what genuinely belongs to the whole application.</para>
/// </summary>
public sealed class SharedModule : IFeatureModule
{
    /// <inheritdoc />
    public string FeatureName => "Shared";

    /// <inheritdoc />
    public void Register(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddSingleton<ILiveOutput, LiveOutput>();
        services.TryAddSingleton<IScreenDesignSignal, ScreenDesignSignal>();
        services.TryAddSingleton<IAccountAccess, AccountAccess>();
        services.TryAddSingleton<IAccountUpkeep, AccountUpkeep>();
        services.TryAddSingleton<AccountNoticeViewModel>();
        services.TryAddSingleton<IChurchDetails, ChurchDetails>();
        services.TryAddSingleton<IUpdateWatch, UpdateWatch>();
        services.TryAddSingleton<ICountdownTimer, CountdownTimer>();
        services.TryAddSingleton<CountdownViewModel>();
        services.TryAddSingleton<IStageNotes, StageNotes>();
        services.TryAddSingleton<StageNotesViewModel>();
        services.TryAddSingleton<ILiveScripture, LiveScripture>();
        services.TryAddSingleton<IMediaPlayback, MediaPlayback>();
        services.TryAddSingleton<PlaybackPreview>();
        services.TryAddSingleton<PlayerBarViewModel>();
        services.TryAddSingleton<OutputPanelViewModel>();
        services.TryAddSingleton<IDialogService, DialogService>();
        // The poster of each video: its first frame, lifted once from the file itself. Core's
        // VideoStills is what lifts it; the media store is what knows where the file is. Here
        // the two are put together and handed to where posters are.
        services.TryAddSingleton<IVideoPosters>(provider =>
            new VideoPosters(
                provider.GetRequiredService<IMediaStore>(),
                provider.GetRequiredService<IVideoStills>()));
        services.TryAddSingleton<IOutputController, OutputController>();
        services.TryAddSingleton<OutputPillsViewModel>();
        // What another computer on the network can make the screen do, and the library it reads
        // from: registered here because what may be read, and what happens when it is, are the same
        // wherever it arrives from.
        services.TryAddSingleton<IRemoteControlSurface, RemoteControlSurface>();
        services.TryAddSingleton<IRemoteLibrary, RemoteLibrary>();
    }
}
