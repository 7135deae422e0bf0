/*
 * Reads one translation: its list of books and any one chapter, each answer wrapped in a Result.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Bible;

/// <summary>One Bible translation.</summary>
public interface IBibleLibrary
{
    BibleTranslation Translation { get; }

    Task<Result<IReadOnlyList<BibleBook>>> ListBooksAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Book and chapter are both chosen by number.
    /// </summary>
    Task<Result<BibleChapter>> ReadChapterAsync(int book, int chapter, CancellationToken cancellationToken);
}
