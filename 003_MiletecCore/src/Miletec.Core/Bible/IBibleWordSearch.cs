using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>The word index of the chosen translation.</summary>
public interface IBibleWordSearch
{
    /// <summary>Whether the index is built.</summary>
    bool IsReady { get; }

    /// <summary>The index, built on first use.</summary>
    Task<Result<BibleWordIndex>> GetAsync(CancellationToken cancellationToken);
}
