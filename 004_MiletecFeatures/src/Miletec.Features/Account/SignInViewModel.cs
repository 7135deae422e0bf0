using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Behaviors;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Account;

/// <summary>
/// Presentation logic of the account sign-in and device-release windows.
/// </summary>
/// <remarks>
/// The e-mail is a plain binding; the <em>password</em> is not. The control keeps it, because
/// nobody bound to it can wipe it afterwards, so it is read through <see cref="IPasswordField"/>
/// only at the moment of the attempt.
/// </remarks>
public sealed partial class SignInViewModel(
    IAccountAccess account,
    IAccountGateway gateway,
    IClock clock,
    ILogger<SignInViewModel> logger) : ObservableObject
{
    private readonly IAccountAccess _account = account ?? throw new ArgumentNullException(nameof(account));
    private readonly IAccountGateway _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
    private readonly IClock _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    private readonly ILogger<SignInViewModel> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    private IPasswordField? _passwordField;

    /// <summary>The session the server refused at the device limit, kept only to release from.</summary>
    private AccountSession? _refused;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    private string? _message;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDetail))]
    private string? _detail;

    [ObservableProperty]
    private string? _detailCode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle))]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDevices))]
    private bool _atDeviceLimit;

    public ObservableCollection<DeviceLineViewModel> Devices { get; } = new();

    public string Title { get; } = Text.Get("SignIn_Title");
    public string Subtitle { get; } = Text.Get("SignIn_WindowSubtitle");

    /// <summary>Raised when, and only when, a device may run. Closing the window leaves it unraised.</summary>
    public event EventHandler? SignedIn;

    public bool HasMessage => !string.IsNullOrEmpty(Message);
    public bool HasDetail => !string.IsNullOrEmpty(Detail);
    public bool HasDevices => Devices.Count > 0;
    public bool IsIdle => !IsBusy;

    public string DeviceHint => Devices.Any(device => device.CanRelease)
        ? Text.Get("SignIn_HintCanRelease")
        : Text.Get("SignIn_HintEnterPassword");

    /// <summary>Hands in the control that holds the password.</summary>
    public void UsePasswordField(IPasswordField field)
    {
        ArgumentNullException.ThrowIfNull(field);

        if (_passwordField is not null)
        {
            _passwordField.Changed -= OnPasswordChanged;
        }

        _passwordField = field;
        field.Changed += OnPasswordChanged;
        SignInCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Lets go of the password and of anything kept for the attempt just finished or abandoned.</summary>
    public void Forget()
    {
        _refused = null;
        if (_passwordField is { } field)
        {
            field.Changed -= OnPasswordChanged;
            field.Clear();
            _passwordField = null;
        }
    }

    private void OnPasswordChanged(object? sender, EventArgs e)
        => SignInCommand.NotifyCanExecuteChanged();

    /// <summary>
    /// Shows what a returned outcome means, the names and times of any devices included.
    /// </summary>
    public void Explain(SignInOutcome outcome)
    {
        ArgumentNullException.ThrowIfNull(outcome);

        if (!_gateway.IsConfigured)
        {
            Message = AccountWords.Refusal(AuthError.NotConfigured);
            Detail = null;
            DetailCode = null;
            return;
        }

        Message = outcome.Error == AuthError.Cancelled ? null : AccountWords.Refusal(outcome.Error);
        Detail = outcome.HasDetail ? AccountWords.Fault(outcome.Fault) : null;
        DetailCode = outcome.HasDetail ? ConnectionFaults.Code(outcome.Fault) : null;

        if (outcome.Error == AuthError.DeviceLimitReached)
        {
            AtDeviceLimit = true;
            Show(outcome.Devices, canRelease: false);
        }
    }

    private void Show(IReadOnlyList<DeviceSlot> devices, bool canRelease)
    {
        Devices.Clear();
        var now = _clock.UtcNow;
        foreach (var device in devices)
        {
            Devices.Add(new DeviceLineViewModel(
                device.Id,
                device.Label,
                AccountWords.LastSeen(device, now),
                device.IsStale(now),
                canRelease));
        }

        OnPropertyChanged(nameof(HasDevices));
        OnPropertyChanged(nameof(DeviceHint));
    }

    private bool CanSignIn()
        => IsIdle
           && SignInValidation.EmailProblem(Email) is null
           && SignInValidation.PasswordLengthProblem(_passwordField?.Length ?? 0) is null;

    [RelayCommand(CanExecute = nameof(CanSignIn))]
    private Task SignInAsync(CancellationToken cancellationToken)
        => AttemptAsync(cancellationToken);

    [RelayCommand]
    private async Task ReleaseAsync(DeviceLineViewModel? device)
    {
        if (device is null || _refused is null || IsBusy)
        {
            return;
        }

        IsBusy = true;
        Message = null;
        try
        {
            var released = await _gateway.ReleaseAsync(_refused, device.Id, CancellationToken.None)
                .ConfigureAwait(true);
            if (!released)
            {
                // The list stays as it stands and the sign-in can be tried again.
                Message = Text.Format("SignIn_ReleaseOffline", device.Label);
                return;
            }

            Devices.Remove(device);
            OnPropertyChanged(nameof(HasDevices));
        }
        catch (Exception ex)
        {
            AccountsLog.SignInFailed(_logger, ex);
            Message = Text.Format("SignIn_ReleaseFailed", device.Label);
            return;
        }
        finally
        {
            IsBusy = false;
        }

        // The password field still holds what is typed: the list is gone and another attempt is natural.
        await AttemptAsync(CancellationToken.None).ConfigureAwait(true);
    }

    private async Task AttemptAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        Message = null;
        Detail = null;
        DetailCode = null;
        AtDeviceLimit = false;
        Devices.Clear();
        OnPropertyChanged(nameof(HasDevices));

        // Cleared only when the attempt is finished with, not while the device list is up:
        // releasing from it re-presents the same password.
        var keepPassword = false;
        try
        {
            var outcome = await _account.SignInAsync(Email, _passwordField?.Read() ?? string.Empty, cancellationToken)
                .ConfigureAwait(true);

            if (outcome.Succeeded)
            {
                _refused = null;
                SignedIn?.Invoke(this, EventArgs.Empty);
                return;
            }

            Message = AccountWords.Refusal(outcome.Error);
            Detail = outcome.HasDetail ? AccountWords.Fault(outcome.Fault) : null;
            DetailCode = outcome.HasDetail ? ConnectionFaults.Code(outcome.Fault) : null;

            if (outcome.Error == AuthError.DeviceLimitReached)
            {
                AtDeviceLimit = true;
                _refused = outcome.Session;
                keepPassword = true;
                Show(outcome.Devices, canRelease: true);
            }
        }
        catch (Exception ex)
        {
            // The account layer reports everything it can itself; reaching here at all is a defect.
            AccountsLog.SignInFailed(_logger, ex);
            Message = Text.Get("Auth_Unexpected");
            Detail = null;
            DetailCode = null;
        }
        finally
        {
            if (!keepPassword)
            {
                _passwordField?.Clear();
            }

            IsBusy = false;
        }
    }
}
