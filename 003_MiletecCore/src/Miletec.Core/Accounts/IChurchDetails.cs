using Miletec.Core.Primitives;

namespace Miletec.Core.Accounts;

/// <summary>The signed-in church's name.</summary>
public interface IChurchDetails
{
    /// <summary>The name, or null before it is known.</summary>
    string? Name { get; }

    /// <summary>Raised when the name changes.</summary>
    event EventHandler? Changed;

    /// <summary>Fetches the name from the service.</summary>
    Task<Result<string>> LoadAsync(CancellationToken cancellationToken = default);
}
