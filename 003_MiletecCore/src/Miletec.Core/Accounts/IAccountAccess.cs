namespace Miletec.Core.Accounts;

/// <summary>The church's sign-in on this computer.</summary>
public interface IAccountAccess
{
    /// <summary>Raised when the session changes.</summary>
    event EventHandler? Changed;

    /// <summary>The session, or null when signed out.</summary>
    AccountSession? Current { get; }

    /// <summary>Whether there is a session.</summary>
    bool IsSignedIn { get; }

    /// <summary>What the church needs told about the sign-in now, or null.</summary>
    AccountNotice? Notice { get; }

    /// <summary>Renews the session's tokens while it runs.</summary>
    Task RefreshAsync(CancellationToken cancellationToken = default);

    /// <summary>Restores the saved session at start and re-checks it.</summary>
    Task<SignInOutcome> RestoreAsync(CancellationToken cancellationToken = default);

    /// <summary>Signs in and claims this computer's device slot.</summary>
    Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken = default);

    /// <summary>Gives this computer's device slot back and forgets the sign-in.</summary>
    Task SignOutAsync(CancellationToken cancellationToken = default);
}
