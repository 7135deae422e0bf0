namespace Miletec.Core.Accounts;

/// <summary>Keeps the session between runs.</summary>
public interface ISessionStore
{
    /// <summary>The saved session, or null.</summary>
    AccountSession? Read();

    /// <summary>Saves it; false when it could not.</summary>
    bool Write(AccountSession session);

    /// <summary>Forgets it; false when it could not.</summary>
    bool Clear();
}
