namespace Miletec.Features.Settings.RemoteControl;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;
using Miletec.Core.Settings;
using Miletec.Features.Shared.Localization;
using Text = Miletec.Features.Shared.Localization.Text;

/// <summary>
/// The Remote control section: the switch, the pairing code, and the key it carries.
/// </summary>
/// <remarks>
/// Everything the section shows is read from the host. A countdown timer keeps the time left current while the control
/// is on. The host's change notifications are posted onto the UI context before anything bound to the screen is touched.
/// </remarks>
public sealed partial class RemoteControlSettingsViewModel : ObservableObject, ISettingsGroup
{
    /// <summary>The character the key is written down with while it is covered.</summary>
    private const char HiddenDigit = '•';

    /// <summary>How often the time left is refreshed.</summary>
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(30);

    /// <summary>How long the key stays shown once revealed.</summary>
    internal static readonly TimeSpan RevealFor = TimeSpan.FromMinutes(1);

    private readonly IRemoteControlHost _host;
    private readonly ISettingsRepository _settings;
    private readonly ILogger<RemoteControlSettingsViewModel> _logger;
    private readonly SynchronizationContext? _uiContext;
    private readonly DispatcherTimer _countdown = new() { Interval = Tick };
    private readonly DispatcherTimer _reveal = new() { Interval = RevealFor };
    private bool _loaded;
    private bool _busy;
    private string? _drawnUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SwitchText))]
    private bool _isOn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShownKey))]
    [NotifyPropertyChangedFor(nameof(ShowKeyText))]
    private bool _isKeyShown;

    [ObservableProperty]
    private BitmapSource? _code;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string _url = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShownKey))]
    private string _key = string.Empty;

    [ObservableProperty]
    private string _expiryLabel = string.Empty;

    [ObservableProperty]
    private string _deviceLabel = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteControlSettingsViewModel"/> class.
    /// </summary>
    /// <param name="host">The remote control host.</param>
    /// <param name="settings">The settings store, holding the enabled flag.</param>
    /// <param name="logger">The settings logger.</param>
    public RemoteControlSettingsViewModel(
        IRemoteControlHost host,
        ISettingsRepository settings,
        ILogger<RemoteControlSettingsViewModel> logger)
    {
        this._host = host ?? throw new ArgumentNullException(nameof(host));
        this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Captured at construction, so the view model must be built on the UI thread; with no
        // context, host notifications run Refresh on whatever thread raised them.
        this._uiContext = SynchronizationContext.Current;

        this._host.Changed += this.OnHostChanged;
        this._countdown.Tick += (_, _) => this.Refresh();
        this._reveal.Tick += (_, _) => this.HideKey();
    }

    /// <summary>Gets the note shown while the key is covered.</summary>
    public string KeyHiddenNote { get; } = Text.Get("Remote_KeyHiddenNote");

    /// <summary>Gets the heading of the column.</summary>
    public string Title { get; } = Text.Get("Settings_Remote");

    /// <summary>Gets what the control is for.</summary>
    public string Purpose { get; } = Text.Get("Remote_Purpose");

    /// <summary>Gets the caption of the switch.</summary>
    public string SwitchLabel { get; } = Text.Get("Remote_Switch");

    /// <summary>Gets the note under the code.</summary>
    public string ScanNote { get; } = Text.Get("Remote_Scan");

    /// <summary>Gets what the key lets through and what it does not.</summary>
    public string AllowedNote { get; } = Text.Get("Remote_Allowed");

    /// <summary>Gets the key, covered unless it is being shown.</summary>
    public string ShownKey => this.IsKeyShown ? this.Key : Hidden(this.Key);

    /// <summary>Gets or sets how long the cover lifts for when the key is shown.</summary>
    internal TimeSpan RevealInterval
    {
        get => this._reveal.Interval;
        set => this._reveal.Interval = value;
    }

    /// <summary>Gets the caption of the key's control, naming what a click does.</summary>
    public string ShowKeyText => Text.Get(this.IsKeyShown ? "Remote_HideKey" : "Remote_ShowKey");

    /// <summary>Gets the switch's caption, naming what it becomes when pushed rather than what it is now.</summary>
    public string SwitchText => Text.Get(this.IsOn ? "Remote_TurnOff" : "Remote_TurnOn");

    /// <summary>Puts the readings on screen the first time the section is opened.</summary>
    public void Opened()
    {
        // This runs only once. Later updates come from host notifications and the countdown.
        if (this._loaded)
        {
            return;
        }

        this._loaded = true;
        Refresh();
    }

    [RelayCommand]
    private async Task ToggleAsync()
    {
        // The flag drops clicks that arrive while the awaits below are pending. The finally block
        // always clears it.
        if (this._busy)
        {
            return;
        }

        this._busy = true;
        this.ErrorMessage = null;
        try
        {
            if (this.IsOn)
            {
                // ConfigureAwait(true) keeps each continuation on the UI context, where the
                // properties and timers are touched.
                await this._host.StopAsync(CancellationToken.None).ConfigureAwait(true);
                await this._settings.SetAsync("remote.enabled", null, CancellationToken.None)
                    .ConfigureAwait(true);
                SettingsLog.RemoteStopped(this._logger);
            }
            else
            {
                // The enabled flag is stored only after a successful start, so a failed start
                // leaves the stored setting as it was.
                Result started = await this._host.StartAsync(CancellationToken.None).ConfigureAwait(true);
                if (started.IsFailure)
                {
                    this.ErrorMessage = ErrorText.For(started.Error);
                }
                else
                {
                    await this._settings.SetAsync("remote.enabled", "1", CancellationToken.None)
                        .ConfigureAwait(true);
                    SettingsLog.RemoteStarted(this._logger);
                }
            }

            // This runs after a failed start as well, so the screen matches the host either way.
            Refresh();
        }
        catch (Exception ex)
        {
            SettingsLog.SettingsFailed(this._logger, ex);
            this.ErrorMessage = Text.Get("Remote_SwitchFailed");
        }
        finally
        {
            this._busy = false;
        }
    }

    [RelayCommand]
    private void NewKey()
    {
        try
        {
            // A new key differs from the shown one, so the Refresh after it covers the key again.
            this._host.NewKey();
            Refresh();
        }
        catch (Exception ex)
        {
            SettingsLog.SettingsFailed(this._logger, ex);
            this.ErrorMessage = Text.Get("Remote_KeyFailed");
        }
    }

    [RelayCommand]
    private void ToggleKey()
    {
        // A shown key hides on a second click. When the control is off, the click only hides, so
        // there is nothing to reveal.
        if (this.IsKeyShown || !this.IsOn)
        {
            this.HideKey();
            return;
        }

        this.IsKeyShown = true;
        // Stop then Start begins a fresh full reveal interval.
        this._reveal.Stop();
        this._reveal.Start();
    }

    private void HideKey()
    {
        this._reveal.Stop();
        this.IsKeyShown = false;
    }

    /// <summary>
    /// Covers a key's characters and leaves the dividers between them where they fall.
    /// </summary>
    private static string Hidden(string key) =>
        string.Create(key.Length, key, static (span, source) =>
        {
            for (var i = 0; i < source.Length; i++)
            {
                // Length and the spaces and dashes are kept, so "AB12-CD34" covers to "••••-••••".
                span[i] = char.IsWhiteSpace(source[i]) || source[i] == '-' ? source[i] : HiddenDigit;
            }
        });

    private void OnHostChanged(object? sender, EventArgs args)
    {
        if (this._uiContext is null || this._uiContext == SynchronizationContext.Current)
        {
            Refresh();
            return;
        }

        // Refresh sets bound properties and starts or stops DispatcherTimers, so a notification
        // from another thread is posted to the captured context. The instance goes in as state so
        // the lambda can stay static.
        this._uiContext.Post(static state => ((RemoteControlSettingsViewModel)state!).Refresh(), this);
    }

    private void Refresh()
    {
        RemoteStatus status = this._host.Status;

        // A key that changes, or a control that stops, covers the key again.
        if (!status.IsRunning || !string.Equals(this.Key, status.Key, StringComparison.Ordinal))
        {
            this.HideKey();
        }

        // Key is assigned only after the comparison above, which needs the old value to notice
        // that the key changed.
        this.IsOn = status.IsRunning;
        this.Url = status.Url;
        this.Key = status.Key;

        if (!status.IsRunning)
        {
            this.Code = null;
            this.ExpiryLabel = string.Empty;
            this.DeviceLabel = string.Empty;
            // The countdown runs only while the control is on.
            this._countdown.Stop();
            return;
        }

        // The code is redrawn only when the address differs from the one last drawn. Code is
        // cleared when the control stops, so a restart at the same address still redraws it.
        if (this.Code is null || !string.Equals(this._drawnUrl, status.Url, StringComparison.Ordinal))
        {
            this.Code = QrImage.Render(status.Url);
            this._drawnUrl = status.Url;
        }

        this.ExpiryLabel = Remaining(status.ExpiresAt);
        // Zero and one have their own wording, two to seven use the plural, and anything above
        // seven uses the full wording.
        this.DeviceLabel = status.DeviceCount switch
        {
            0 => Text.Get("Remote_NoPhone"),
            1 => Text.Get("Remote_OnePhone"),
            <= 7 => Text.Format("Remote_Phones", status.DeviceCount),
            _ => Text.Format("Remote_PhonesFull", status.DeviceCount),
        };

        this._countdown.Start();
    }

    /// <summary>
    /// Words the time left before the code is replaced: hours and minutes, or minutes once less than an hour is left.
    /// </summary>
    private static string Remaining(DateTimeOffset expires)
    {
        TimeSpan left = expires - DateTimeOffset.UtcNow;
        if (left <= TimeSpan.Zero)
        {
            // A deadline already reached reads as being replaced, never as a negative time.
            return Text.Get("Remote_Replacing");
        }

        if (left.TotalHours >= 1)
        {
            // TotalHours is truncated and Minutes is only the minute part. For example, 90 minutes
            // left gives 1 and 30.
            return Text.Format("Remote_LastsHours", (int)left.TotalHours, left.Minutes);
        }

        // Under a minute left truncates to 0, so Max keeps the label at one minute until the
        // deadline passes. For example, 40 seconds shows as 1.
        return Text.Format("Remote_LastsMinutes", Math.Max(1, (int)left.TotalMinutes));
    }
}
