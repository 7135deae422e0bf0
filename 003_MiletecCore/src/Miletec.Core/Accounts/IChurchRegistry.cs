using Miletec.Core.Primitives;

namespace Miletec.Core.Accounts;

/// <summary>Where the church's details are kept.</summary>
public interface IChurchRegistry
{
    /// <summary>The name of the session's church.</summary>
    Task<Result<string>> GetNameAsync(AccountSession session, CancellationToken cancellationToken);
}
