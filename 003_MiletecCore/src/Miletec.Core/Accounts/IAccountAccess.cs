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

    /// <summary>Renews the session's tokens while it runs.</summary>
    Task RefreshAsync(CancellationToken cancellationToken);

    /// <summary>Restores the saved session at start and re-checks it.</summary>
    Task<SignInOutcome> RestoreAsync(CancellationToken cancellationToken);

    /// <summary>Signs in and claims this computer's device slot.</summary>
    Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken);
}
