namespace Miletec.Core.Accounts;

/// <summary>The sign-in service.</summary>
public interface IAccountGateway
{
    /// <summary>Whether this build knows a sign-in service.</summary>
    bool IsConfigured { get; }

    /// <summary>Frees one device slot of the account.</summary>
    Task<bool> ReleaseAsync(AccountSession session, string deviceId, CancellationToken cancellationToken);
}
