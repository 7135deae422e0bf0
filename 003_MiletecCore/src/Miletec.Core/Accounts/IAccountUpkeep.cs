namespace Miletec.Core.Accounts;

/// <summary>Keeps the session and the update check fresh while the program runs.</summary>
public interface IAccountUpkeep
{
    /// <summary>Starts the rounds.</summary>
    void Start();

    /// <summary>Stops them.</summary>
    void Stop();
}
