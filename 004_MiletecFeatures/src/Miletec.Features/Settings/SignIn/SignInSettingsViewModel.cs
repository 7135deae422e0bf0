/*
 * Backs the sign-in settings page. It reads the signed-in session from the account access. When
 * the page opens, it fetches that session's computers through the gateway and turns each into a
 * line, with last-seen words and staleness judged against one clock reading. Signing out runs
 * under a busy flag that disables its command, then reloads the list. The account's Changed event
 * re-raises the properties that read the account and re-checks the command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Features.Account;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings.SignIn;

/// <summary>
/// The Sign-in page of the settings: who is signed in on this computer, the computers
/// the account is signed in on, and signing this computer out.
/// </summary>
public sealed partial class SignInSettingsViewModel : ObservableObject, ISettingsGroup
{
    private readonly IAccountAccess _account;
    private readonly IAccountGateway _gateway;
    private readonly IClock _clock;
    private readonly ILogger<SignInSettingsViewModel> _logger;

    public SignInSettingsViewModel(
        IAccountAccess account,
        IAccountGateway gateway,
        IClock clock,
        ILogger<SignInSettingsViewModel> logger)
    {
        _account = account ?? throw new ArgumentNullException(nameof(account));
        _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // IsSignedIn and SignedInAs read the account directly and have no backing fields, so
        // account changes must re-raise them by hand.
        _account.Changed += (_, _) => Refresh();
    }

    public string Title { get; } = Text.Get("Settings_SignIn");

    public bool IsSignedIn => _account.IsSignedIn;

    /// <summary>The account signed in on this computer, in words.</summary>
    public string SignedInAs => _account.Current is { } session
        ? Text.Format("SignInSettings_SignedInAs", session.Email)
        : Text.Get("SignInSettings_NotSignedIn");

    /// <summary>The computers the account is signed in on.</summary>
    public ObservableCollection<DeviceLineViewModel> Devices { get; } = new();

    /// <summary>
    /// This is computed from the collection's count, and nothing raises it automatically.
    /// LoadDevicesAsync raises it after each load.
    /// </summary>
    public bool HasDevices => Devices.Count > 0;

    /// <summary>
    /// The generated IsBusy setter re-checks SignOutCommand's CanExecute on each change.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignOutCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>Re-reads the account's computers each time the page is shown.</summary>
    public void Opened() => _ = LoadDevicesAsync();

    /// <summary>
    /// Rebuilds the device lines from scratch. With no session, the list is left empty.
    /// </summary>
    private async Task LoadDevicesAsync()
    {
        // Clearing first means a failed or signed-out load never shows the previous lines or
        // error.
        ErrorMessage = null;
        Devices.Clear();
        if (_account.Current is { } session)
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the
                // ObservableCollection is changed where the page's bindings expect.
                var devices = await _gateway.DevicesAsync(session).ConfigureAwait(true);
                // One clock reading is used for every device, so all last-seen words and staleness
                // flags are judged at the same instant.
                var now = _clock.UtcNow;
                foreach (var device in devices)
                {
                    // The device this machine reports as its own gets its label wrapped in the
                    // this-computer wording.
                    Devices.Add(new DeviceLineViewModel(
                        device.Id,
                        device.IsThisMachine ? Text.Format("SignInSettings_ThisComputer", device.Label) : device.Label,
                        AccountWords.LastSeen(device, now),
                        device.IsStale(now),
                        false));
                }
            }
            catch (Exception exception)
            {
                // Any failure of the gateway is logged and shown as one message. The lines added
                // before the failure are kept.
                AccountsLog.DevicesFailed(_logger, exception);
                ErrorMessage = Text.Get("SignInSettings_DevicesFailed");
            }
        }

        // Raised on both success and failure, because the collection's changes do not raise
        // HasDevices.
        OnPropertyChanged(nameof(HasDevices));
    }

    /// <summary>
    /// Example: when signed in and not busy, the command is enabled. During a sign-out, IsBusy is
    /// true and the command is disabled.
    /// </summary>
    private bool CanSignOut() => IsSignedIn && !IsBusy;

    /// <summary>Signs this computer out, which gives up its place among the account's computers.</summary>
    [RelayCommand(CanExecute = nameof(CanSignOut))]
    private async Task SignOutAsync()
    {
        // Setting IsBusy disables the command at once, so a second click cannot start a second
        // sign-out.
        IsBusy = true;
        try
        {
            await _account.SignOutAsync().ConfigureAwait(true);
        }
        finally
        {
            // The finally clears the busy flag even if sign-out throws. The exception then
            // propagates and the reload below is skipped.
            IsBusy = false;
        }

        // Reloads after sign-out. If no session remains, the list ends empty and HasDevices turns
        // false.
        await LoadDevicesAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Runs on each account change and re-raises the account-derived properties.
    /// </summary>
    private void Refresh()
    {
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(SignedInAs));
        // Sign-out availability depends on IsSignedIn, so the command is told to re-check
        // CanSignOut.
        SignOutCommand.NotifyCanExecuteChanged();
    }
}
