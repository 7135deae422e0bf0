/*
 * Declares the song library's storage. Counting and listing both take a SongQuery, and listing
 * also takes a nullable cursor and a count for paging.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>The song library.</summary>
public interface ISongRepository
{
    Task<int> CountAsync(SongQuery query, CancellationToken cancellationToken);

    Task<SongPage> ListTitlesAsync(SongQuery query, SongCursor? cursor, int count, CancellationToken cancellationToken);

    Task<Song?> FindAsync(long songId, CancellationToken cancellationToken);

    Task<Result<long>> AddAsync(SongDraft draft, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other methods, the token here has a default value.
    /// </summary>
    Task<Result> UpdateAsync(long songId, SongDraft draft, CancellationToken cancellationToken = default);

    Task<Result> DeleteAsync(long songId, CancellationToken cancellationToken);
}
