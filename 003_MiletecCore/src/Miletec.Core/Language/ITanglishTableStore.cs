using Miletec.Core.Primitives;

namespace Miletec.Core.Language;

/// <summary>Keeps the Tanglish table.</summary>
public interface ITanglishTableStore
{
    /// <summary>Raised when the table is saved.</summary>
    event EventHandler? Changed;

    Task<TanglishTable> GetAsync(CancellationToken cancellationToken);

    Task<Result> SaveAsync(TanglishTable table, CancellationToken cancellationToken);

    /// <summary>Puts the default table back.</summary>
    Task<Result> ResetAsync(CancellationToken cancellationToken);
}
