using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>The translations at hand and the one chosen.</summary>
public interface IBibleShelf
{
    /// <summary>Raised when another translation is chosen.</summary>
    event EventHandler? Changed;

    IReadOnlyList<BibleTranslation> Translations { get; }

    /// <summary>The chosen translation.</summary>
    Task<IBibleLibrary> GetCurrentAsync(CancellationToken cancellationToken);

    Task<Result> ChooseAsync(BibleTranslation translation, CancellationToken cancellationToken);
}
