/*
 * Declares how screens are stored. Lookups return the data or null. Every write returns a Result,
 * and CreateAsync's Result carries the new screen's id.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Screens;

/// <summary>The screens.</summary>
public interface IScreenRepository
{
    Task<IReadOnlyList<Screen>> ListAsync(CancellationToken cancellationToken);

    Task<Screen?> FindAsync(long screenId, CancellationToken cancellationToken);

    Task<Result<long>> CreateAsync(string name, CancellationToken cancellationToken);

    Task<Result> DeleteAsync(long screenId, CancellationToken cancellationToken);

    /// <summary>
    /// The display id may be null here, and so may the background item id below.
    /// </summary>
    Task<Result> AssignDisplayAsync(long screenId, string? displayId, CancellationToken cancellationToken);

    Task<Result> SetBackgroundAsync(long screenId, long? backgroundItemId, CancellationToken cancellationToken);

    /// <summary>
    /// The margin is given as a double percent.
    /// </summary>
    Task<Result> SetSafeMarginAsync(long screenId, double percent, CancellationToken cancellationToken);

    /// <summary>Creates the starter screens when there are none; how many it created.</summary>
    Task<Result<int>> CreateStartersAsync(IReadOnlyList<StarterScreen> starters, CancellationToken cancellationToken);
}
