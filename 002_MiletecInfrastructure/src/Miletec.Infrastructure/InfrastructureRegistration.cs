/*
 * Registers the application's services in a dependency-injection container, covering accounts,
 * windowing, storage, native media, settings, remote control and Bible lookup. Two shorter
 * overloads fill in default options and paths and forward to the full overload. Before registering
 * anything, the full overload builds a logger factory from the paths and tries to narrow the
 * native library search path, logging a refusal. Every service is a singleton, so one instance is
 * shared across the process once it is first resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Backgrounds;
using Miletec.Core.Bible;
using Miletec.Core.Capture;
using Miletec.Core.Diagnostics;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Remote;
using Miletec.Core.Screens;
using Miletec.Core.Language;
using Miletec.Core.Localization;
using Miletec.Core.Settings;
using Miletec.Core.Songs;
using Miletec.Core.Updates;
using Miletec.Infrastructure.Accounts;
using Miletec.Infrastructure.Bible;
using Miletec.Infrastructure.Diagnostics;
using Miletec.Infrastructure.Interop;
using Miletec.Infrastructure.Logging;
using Miletec.Infrastructure.Remote;
using Miletec.Infrastructure.Storage;
using Miletec.Infrastructure.Storage.Media;
using Miletec.Infrastructure.Storage.Sqlite;
using Miletec.Infrastructure.Time;
using Miletec.Infrastructure.Updates;

namespace Miletec.Infrastructure;

/// <summary>
/// Wires the Miletec infrastructure layer into a DI container: persistence, local files, and the log.
/// Idempotent — every registration uses TryAdd*, so calling it more than once is harmless and a
/// host (or a test) can register its own implementation of any service before calling this.
/// </summary>
public static class InfrastructureRegistration
{
    /// <summary>The shipped infrastructure, with the default file layout and log level.</summary>
    public static IServiceCollection AddMiletecInfrastructure(this IServiceCollection services)
        => services.AddMiletecInfrastructure(new SupabaseOptions());

    /// <summary>The infrastructure with the Supabase credentials.</summary>
    public static IServiceCollection AddMiletecInfrastructure(this IServiceCollection services,
        SupabaseOptions supabase)
        => services.AddMiletecInfrastructure(supabase, new AppPaths());

    /// <param name="paths">Where Miletec keeps its local data.</param>
    public static IServiceCollection AddMiletecInfrastructure(this IServiceCollection services,
        SupabaseOptions supabase, AppPaths paths)
    {
        // These guards run before any registration, so a null argument throws and leaves the
        // collection unchanged.
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(supabase);
        ArgumentNullException.ThrowIfNull(paths);

        // Logging first, so a refused narrowing of the native library search can be reported.
        var loggerFactory = MiletecLoggerFactory.Create(paths, Serilog.Events.LogEventLevel.Information);
        // A false result only produces a log entry; registration goes on either way.
        if (!DllSearchPath.TryNarrow())
        {
            InteropLogMessages.DllSearchNarrowingRefused(loggerFactory.CreateLogger(typeof(DllSearchPath)));
        }

        // If a host registered IAppPaths earlier, its instance wins here, yet the logger factory
        // above was still built from the paths passed in.
        services.TryAddSingleton<IAppPaths>(paths);

        // The account layer — Miletec's own, no Supabase SDK.
        services.TryAddSingleton(supabase);
        // Each TryAdd here maps an interface to a type the container constructs, so the
        // constructor dependencies of these types must themselves be registered.
        services.TryAddSingleton<IDeviceIdentity, MachineDeviceIdentity>();
        services.TryAddSingleton<ISessionStore, DpapiSessionStore>();
        services.TryAddSingleton<SupabaseHttp>();
        services.TryAddSingleton<IAccountGateway, SupabaseGateway>();
        services.TryAddSingleton<IChurchRegistry, SupabaseChurchRegistry>();
        services.TryAddSingleton<IReleaseFeed, SupabaseReleases>();
        // Open a web page in the default browser.
        services.TryAddSingleton<ILauncher, BrowserLauncher>();
        services.TryAddSingleton<IClock, SystemClock>();
        // The same factory instance that logged the search-path refusal becomes the container's
        // factory, so startup and later logs go through one pipeline.
        services.TryAddSingleton(loggerFactory);
        // An open generic registration lets any ILogger<T> be resolved as a Logger<T> built on the
        // registered factory.
        services.TryAddSingleton(typeof(ILogger<>), typeof(Logger<>));
        services.TryAddSingleton<ISystemMetricsMonitor, SystemMetricsMonitor>();
        services.TryAddSingleton<IWindowChrome, WindowChrome>();
        services.TryAddSingleton<IClipboard, WindowsClipboard>();
        services.TryAddSingleton<IDisplayCatalog, DisplayCatalog>();

        // Registered under its concrete type so that the next line can forward to it.
        services.TryAddSingleton<MiletecDatabase>();
        // Forwarding through the factory makes ILibraryHealth resolve to the same MiletecDatabase
        // instance rather than a second database object.
        services.TryAddSingleton<ILibraryHealth>(static sp => sp.GetRequiredService<MiletecDatabase>());
        services.TryAddSingleton<ISongRepository, SqliteSongRepository>();
        services.TryAddSingleton<IPlaylistRepository, SqlitePlaylistRepository>();
        services.TryAddSingleton<IScreenRepository, SqliteScreenRepository>();
        services.TryAddSingleton<IScreenWidgetRepository, SqliteScreenWidgetRepository>();
        services.TryAddSingleton<IBackgroundRepository, SqliteBackgroundRepository>();
        services.TryAddSingleton<IMediaStore, MediaStore>();
        services.TryAddSingleton<IMediaLibrary, SqliteMediaLibrary>();
        services.TryAddSingleton<IMediaLibraryFiles, MediaLibraryFiles>();
        // The Native* types sit behind the core interfaces, so a test can register its own
        // implementations first and these are skipped.
        services.TryAddSingleton<IDisplaySurfaces, NativeDisplaySurfaces>();
        services.TryAddSingleton<INdiSenders, NativeNdiSenders>();
        services.TryAddSingleton<IMediaEngine, NativeMediaEngine>();
        services.TryAddSingleton<IVideoStills, NativeVideoStills>();
        services.TryAddSingleton<IAudioMeters, NativeAudioMeters>();
        services.TryAddSingleton<ICaptureDevices, NativeCaptureDevices>();
        services.TryAddSingleton<ISettingsRepository, SqliteSettingsRepository>();
        services.TryAddSingleton<IChurchProfileStore, ChurchProfileStore>();
        services.TryAddSingleton<ITanglishTableStore, TanglishTableStore>();
        services.TryAddSingleton<IUiLanguageStore, UiLanguageStore>();
        services.TryAddSingleton<IRemoteControlHost, RemoteControlHost>();
        services.TryAddSingleton<IBibleWordSearch, BibleWordSearch>();
        // A factory delegate is used because the shelf is assembled from sources discovered at
        // resolution time, not from a fixed constructor.
        services.TryAddSingleton<IBibleShelf>(static sp =>
        {
            // One logger is shared by every SqliteBibleLibrary created below.
            var log = sp.GetRequiredService<ILogger<SqliteBibleLibrary>>();
            var books = new List<IBibleLibrary>();
            // Sources are looked up next to the running application; each installed source becomes
            // one library, and none found gives an empty shelf.
            books.AddRange(BibleSources.Installed(AppContext.BaseDirectory)
                .Select(source => new SqliteBibleLibrary(source, log)));
            // The list is wrapped read-only before handing it over, and the shelf also receives
            // the settings repository.
            return new BibleShelf(books.AsReadOnly(), sp.GetRequiredService<ISettingsRepository>(),
                sp.GetRequiredService<ILogger<BibleShelf>>());
        });

        // Returning the collection allows further registration calls to be chained.
        return services;
    }
}
