using Miletec.Core.Primitives;

namespace Miletec.Core.Abstractions;

/// <summary>Checks that the library can be opened and used.</summary>
public interface ILibraryHealth
{
    /// <summary>Opens the library and reports what is wrong with it, if anything.</summary>
    Task<Result> CheckAsync(CancellationToken cancellationToken);
}
