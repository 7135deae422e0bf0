using Miletec.Core.Accounts;

namespace Miletec.Core.Updates;

/// <summary>Whether this copy is up to date.</summary>
public interface IUpdateWatch
{
    event EventHandler? Changed;

    /// <summary>The release last heard of.</summary>
    ReleaseInfo? Published { get; }

    /// <summary>Whether the feed has answered at all.</summary>
    bool Answered { get; }

    UpdateState State { get; }

    /// <summary>What to tell the operator about it, or null.</summary>
    AccountNotice? Notice { get; }

    Task CheckAsync(CancellationToken cancellationToken);
}
