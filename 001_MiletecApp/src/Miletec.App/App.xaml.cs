using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Miletec.App.Composition;
using Miletec.App.Hosting;
using Miletec.Core.Abstractions;
using Miletec.Core.Localization;
using Miletec.Core.Output;
using Miletec.Features.Account;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shell;
using Miletec.Infrastructure.Interop;

namespace Miletec.App;

/// <summary>
/// Entry. Resolves dependencies, decides which window owns the lifetime, and
/// guarantees a clear message when startup fails as well as a clean one when
/// it succeeds.
/// </summary>
public partial class App
{
    // How long the starting-up window is allowed to stay hidden. On a normal
    // start it is never shown; only a genuinely slow step reveals it.
    private static readonly TimeSpan ShowStartingAfter = TimeSpan.FromSeconds(1);

    // One read, and it runs on a thread-pool thread and is abandoned at the
    // limit.
    private static readonly TimeSpan LanguageReadLimit = TimeSpan.FromSeconds(10);

    private static readonly TimeSpan LibraryCheckLimit = TimeSpan.FromSeconds(30);

    private ServiceProvider? _services;
    private ILogger<App>? _logger;
    private Core.Diagnostics.ISystemMetricsMonitor? _metrics;
    private IOutputController? _outputs;
    private Core.Accounts.IAccountUpkeep? _upkeep;
    private ISingleInstance? _instance;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // First, before anything else. Exactly one copy at a time: this claims
        // the instance before a window exists. A copy that cannot take it either
        // wakes the running one or says that a stranger holds it.
        _instance = new SingleInstanceGuard();
        TimeSpan after = e.Args.Contains(ApplicationRestart.WaitArgument, StringComparer.Ordinal)
            ? ApplicationRestart.Patience
            : TimeSpan.Zero;

        if (!_instance.TryClaim(after))
        {
            if (_instance.HeldByStranger)
            {
                Refuse(Text.Get("App_HeldByStranger"));
            }
            else
            {
                // The running copy acted on this invocation—bringing itself
                // forward—so this one has nothing to do.
                _instance.WakeExisting();
            }

            Shutdown();
            return;
        }

        _instance.WakeRequested += OnWakeRequested;

        // Setting the icon application-wide covers the shell and every owned
        // window.
        Resources["Miletec.Image.AppIcon"] = BitmapFrame.Create(
            new Uri("pack://application:,,,/Miletec;component/Assets/miletec.ico", UriKind.Absolute),
            BitmapCreateOptions.None,
            BitmapCacheOption.OnLoad);

        _services = CompositionRoot.Build();
        ILoggerFactory factory = _services.GetRequiredService<ILoggerFactory>();
        _logger = factory.CreateLogger<App>();
        GlobalExceptionHandler.Attach(this, factory);

        UseLanguage(_services, _logger);

        AppLog.Starting(_logger, "Miletec", Core.AppInfo.Version);
        string ui = _services.GetRequiredService<IUiLanguageStore>().Current.Code;
        AppLog.ShownIn(_logger, ui);
        CompositionRoot.LogComposition(_logger);

        // Once, for the whole session.
        _metrics = _services.GetRequiredService<Core.Diagnostics.ISystemMetricsMonitor>();
        _metrics.Start();

        // OnMainWindowClose would shut the app down the instant a modal closes.
        // We own the lifetime explicitly here.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // Keep every slow step off the dispatcher: the library check and sign-in
        // are I/O, the update check is a network round trip, and the sign-in
        // window blocks on ShowDialog.
        IServiceProvider services = _services;
        StartupBoundary.RunAsync(
            () => ContinueStartupAsync(services),
            () => MainWindow is ShellWindow shell && shell.IsVisible,
            OnStartupFailed);
    }

    /// <summary>
    /// Logs a startup failure and—if the shell is not already up—ends the
    /// process visibly. Startup must never fail silently.
    /// </summary>
    private void OnStartupFailed(Exception exception, bool shellIsUp)
    {
        if (_logger is not null)
        {
            AppLog.StartupFailed(_logger, exception, shellIsUp);
        }

        if (shellIsUp)
        {
            // Already on screen: the normal exception boundary owns it from here.
            return;
        }

        try
        {
            foreach (Window window in Windows.OfType<Window>().ToList())
            {
                window.Close();
            }

            Refuse(Text.Get("App_UnexpectedProblem"));
        }
        catch (Exception deeper)
        {
            // We are already failing; log it and exit regardless.
            if (_logger is not null)
            {
                AppLog.StartupFailed(_logger, deeper, shellIsUp);
            }
        }
        finally
        {
            Shutdown();
        }
    }

    private async Task ContinueStartupAsync(IServiceProvider services)
    {
        if (!await LibraryIsSafeAsync(services).ConfigureAwait(true))
        {
            Shutdown();
            return;
        }

        if (!await SignInAsync(services).ConfigureAwait(true))
        {
            if (_logger is not null)
            {
                AppLog.SignInAbandoned(_logger);
            }

            Shutdown();
            return;
        }

        if (!await IsCurrentEnoughAsync(services).ConfigureAwait(true))
        {
            // A newer release must be installed first—say so in plain terms and
            // get out of the way.
            Shutdown();
            return;
        }

        ShellWindow shell = services.GetRequiredService<ShellWindow>();

        // Owned windows (Settings, About, etc.) want a parent from the very
        // first modal they open.
        MainWindow = shell;

        shell.Show();

        // Runtime shutdown policy: the app lives exactly as long as the shell.
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        if (_logger is not null)
        {
            AppLog.ShellShown(_logger);
        }

        _upkeep = services.GetRequiredService<Core.Accounts.IAccountUpkeep>();
        _upkeep.Start();

        // Output starts *after* the window is up, so the operator is not kept
        // waiting on a black screen.
        _outputs = services.GetRequiredService<IOutputController>();
        _ = StartOutputAsync(
            services.GetRequiredService<Core.Screens.IScreenRepository>(),
            services.GetRequiredService<Core.Settings.IChurchProfileStore>(),
            _outputs,
            _logger);

        _ = StartRemoteAsync(
            services.GetRequiredService<Core.Settings.ISettingsRepository>(),
            services.GetRequiredService<Core.Remote.IRemoteControlHost>(),
            _logger);
    }

    private async Task<bool> LibraryIsSafeAsync(IServiceProvider services)
    {
        using var limit = new CancellationTokenSource(LibraryCheckLimit);
        Core.Primitives.Result result = await services
            .GetRequiredService<Core.Abstractions.ILibraryHealth>()
            .CheckAsync(limit.Token)
            .ConfigureAwait(true);

        if (result.IsSuccess)
        {
            return true;
        }

        // A refusal is shown as localized text, and never becomes a crash.
        if (_logger is not null)
        {
            AppLog.LibraryRefused(_logger, result.Error.Code);
        }

        Refuse(ErrorText.For(result.Error));
        return false;
    }

    /// <summary>
    /// Says that startup cannot go on. The message box is given an invisible,
    /// zero-sized owner window so it always has a focusable owner; the owner is
    /// closed once the message has been dismissed.
    /// </summary>
    private static void Refuse(string message)
    {
        var host = new Window
        {
            Title = "Miletec",
            Width = 0,
            Height = 0,
            WindowStyle = WindowStyle.None,
            ShowInTaskbar = false,
            ShowActivated = false,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };

        host.Show();

        try
        {
            MessageBox.Show(host, message, "Miletec", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            host.Close();
        }
    }

    private static void UseLanguage(IServiceProvider services, ILogger? logger)
    {
        IUiLanguageStore store = services.GetRequiredService<IUiLanguageStore>();

        var limit = new CancellationTokenSource(LanguageReadLimit);
        Task<UiLanguage> load = Task.Run(() => store.LoadAsync(limit.Token));

        // When the wait below gives up, the read is still in flight and still
        // uses the token. The source is disposed once the read has finished,
        // rather than by `using` once the method returns.
        load.ContinueWith(_ => limit.Dispose(), TaskScheduler.Default);

        UiLanguage language = UiLanguage.English;
        try
        {
            if (load.Wait(LanguageReadLimit + TimeSpan.FromSeconds(1)))
            {
                language = load.Result;
            }
            else
            {
                AppLog.LanguageReadSlow(logger);
            }
        }
        catch (AggregateException)
        {
            AppLog.LanguageReadSlow(logger);
        }

        var culture = CultureInfo.GetCultureInfo(language.Code);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    private async Task<bool> SignInAsync(IServiceProvider services)
    {
        Core.Accounts.IAccountAccess account = services.GetRequiredService<Core.Accounts.IAccountAccess>();

        Task<Core.Accounts.SignInOutcome> resuming = account.RestoreAsync(CancellationToken.None);

        // Restoring may bring a session back on its own, so we wait—but only
        // briefly. Past ShowStartingAfter we say so, because a blank screen is
        // indistinguishable from a hang.
        Window? waiting = null;
        if (await Task.WhenAny(resuming, Task.Delay(ShowStartingAfter)).ConfigureAwait(true) != resuming)
        {
            waiting = services.GetRequiredService<StartingWindow>();
            waiting.Show();

            if (_logger is not null)
            {
                AppLog.StartingSlowly(_logger);
            }
        }

        Core.Accounts.SignInOutcome outcome;
        try
        {
            outcome = await resuming.ConfigureAwait(true);
        }
        finally
        {
            waiting?.Close();
        }

        if (outcome.Succeeded)
        {
            return true;
        }

        var window = services.GetRequiredService<SignInWindow>();
        ((SignInViewModel)window.DataContext).Explain(outcome);
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// Another launch asked this copy to come forward. The request arrives on
    /// another thread, so the window is raised on the dispatcher.
    /// </summary>
    private void OnWakeRequested(object? sender, EventArgs e)
    {
        _ = Dispatcher.BeginInvoke(Raise);
    }

    private void Raise()
    {
        Window? window = MainWindow
            ?? Windows.OfType<Window>().LastOrDefault(w => w.IsVisible);
        if (window is null)
        {
            return;
        }

        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();
    }

    private async Task<bool> IsCurrentEnoughAsync(IServiceProvider services)
    {
        Core.Updates.IUpdateWatch updates = services.GetRequiredService<Core.Updates.IUpdateWatch>();

        // The check may hang on a dead endpoint, so a slow one reveals the
        // starting window.
        await WhileWaiting(services, () => updates.CheckAsync(CancellationToken.None)).ConfigureAwait(true);

        if (!Core.Updates.UpdateStanding.MustUpdateNow(updates.State, updates.Answered)
            || updates.Published is not { } latest)
        {
            return true;
        }

        if (_logger is not null)
        {
            UpdateBlockLog.Blocked(_logger, latest.VersionShown);
        }

        var viewModel = new UpdateRequiredViewModel(
            latest,
            services.GetRequiredService<Core.Abstractions.ILauncher>(),
            services.GetRequiredService<ILoggerFactory>().CreateLogger<UpdateRequiredViewModel>());

        new UpdateRequiredWindow(viewModel, services.GetRequiredService<Core.Abstractions.IWindowChrome>()).ShowDialog();
        return false;
    }

    /// <summary>
    /// Waits out whatever step might hang, but reveals the holding window only if
    /// the step has not finished within <see cref="ShowStartingAfter"/>—a normal
    /// start must never flash a splash. The holding window is closed once the
    /// step ends, however it ends.
    /// </summary>
    private async Task WhileWaiting(IServiceProvider services, Func<Task> work)
    {
        Task running = work();

        Window? waiting = null;
        if (await Task.WhenAny(running, Task.Delay(ShowStartingAfter)).ConfigureAwait(true) != running)
        {
            waiting = services.GetRequiredService<StartingWindow>();
            waiting.Show();
            if (_logger is not null)
            {
                AppLog.StartingSlowly(_logger);
            }
        }

        try
        {
            await running.ConfigureAwait(true);
        }
        finally
        {
            waiting?.Close();
        }
    }

    private static async Task StartRemoteAsync(Core.Settings.ISettingsRepository settings, Core.Remote.IRemoteControlHost remote, ILogger? logger)
    {
        try
        {
            System.Collections.Generic.IReadOnlyDictionary<string, string?> saved =
                await settings.ListAsync(CancellationToken.None).ConfigureAwait(true);

            if (saved.TryGetValue("remote.enabled", out string? value) && value == "1")
            {
                Core.Primitives.Result started = await remote.StartAsync(CancellationToken.None).ConfigureAwait(true);
                if (started.IsFailure && logger is not null)
                {
                    AppLog.RemoteNotRestored(logger, started.Error.Code);
                }
            }
        }
        catch (Exception exception)
        {
            if (logger is not null)
            {
                AppLog.RemoteRestoreFailed(logger, exception);
            }
        }
    }

    private static async Task StartOutputAsync(
        Core.Screens.IScreenRepository screens,
        Core.Settings.IChurchProfileStore church,
        IOutputController outputs,
        ILogger? logger)
    {
        // The starting set has to exist before anyone can run it.
        try
        {
            Core.Primitives.Result<int> created = await screens
                .CreateStartersAsync(Core.Screens.StarterScreens.Build(ScreenNames.Starter), CancellationToken.None)
                .ConfigureAwait(true);

            if (created.IsFailure && logger is not null)
            {
                AppLog.StartersRefused(logger, created.Error.Code);
            }
        }
        catch (Exception exception)
        {
            if (logger is not null)
            {
                AppLog.StartersFailed(logger, exception);
            }
        }

        // The church profile is loaded here, before output syncs.
        try
        {
            await church.LoadAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception)
        {
            // Optional: without it the details simply stay empty.
        }

        // Sync rather than SwitchScreen: output comes up showing whatever the
        // last session ended on.
        await outputs.SyncAsync(CancellationToken.None).ConfigureAwait(true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_logger is not null)
        {
            AppLog.ShuttingDown(_logger, "Miletec", e.ApplicationExitCode);
        }

        _outputs?.Dispose();
        _outputs = null;

        _metrics?.Stop();
        _metrics = null;

        _upkeep?.Stop();
        _upkeep = null;

        _services?.Dispose();
        _services = null;

        // Last: the single-instance claim is released only once everything
        // else has been torn down.
        _instance?.Dispose();
        _instance = null;

        base.OnExit(e);
    }
}
