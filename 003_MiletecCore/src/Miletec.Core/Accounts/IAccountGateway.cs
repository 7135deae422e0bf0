namespace Miletec.Core.Accounts;

/// <summary>The sign-in service.</summary>
public interface IAccountGateway
{
    /// <summary>Whether this build knows a sign-in service.</summary>
    bool IsConfigured { get; }

    /// <summary>Signs in with an e-mail and password; the session, not yet holding a device slot.</summary>
    Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken = default);

    /// <summary>Renews the session's tokens; the old refresh token is spent.</summary>
    Task<SignInOutcome> RefreshAsync(AccountSession session, CancellationToken cancellationToken = default);

    /// <summary>Claims this computer's device slot; refused at the limit with the account's other computers.</summary>
    Task<SignInOutcome> ClaimAsync(AccountSession session, CancellationToken cancellationToken = default);

    /// <summary>Frees one device slot of the account.</summary>
    Task<bool> ReleaseAsync(AccountSession session, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>The account's device slots.</summary>
    Task<IReadOnlyList<DeviceSlot>> DevicesAsync(AccountSession session, CancellationToken cancellationToken = default);
}
