using Miletec.Core.Accounts;
using Miletec.Core.Primitives;

namespace Miletec.Core.Updates;

/// <summary>Where published releases are announced.</summary>
public interface IReleaseFeed
{
    /// <summary>The current release, or null when none is published.</summary>
    Task<Result<ReleaseInfo?>> GetCurrentAsync(AccountSession session, CancellationToken cancellationToken);
}
