/*
 * Keeps playlists and their ordered song lists in SQLite, opening a fresh connection from
 * MiletecDatabase for each call and disposing it when the call ends. Names pass through
 * PlaylistValidation.CleanName before any SQL runs. Reads return plain lists and let exceptions
 * through. Writes catch SqliteException and return a Result instead: a constraint failure becomes
 * a domain error chosen by the method (name taken, or playlist missing), and any other SQLite
 * error is logged and reported as StoreFailed. The caps of MaxPlaylists and MaxSongsPerPlaylist
 * are checked inside SQL or inside a transaction, and every timestamp is written as text from
 * Now().
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Primitives;
using Miletec.Core.Songs;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>
/// The playlists in <c>playlists</c> and their songs, in service order, in <c>playlist_songs</c>.
/// Names follow <see cref="PlaylistValidation"/>; the unique name column says when one is taken.
/// </summary>
public sealed class SqlitePlaylistRepository : IPlaylistRepository
{
    /// <summary>The most playlists a library keeps.</summary>
    public const int MaxPlaylists = 500;

    /// <summary>The most songs one playlist carries.</summary>
    public const int MaxSongsPerPlaylist = 500;

    /// <summary>
    /// SQLite's result code for any constraint failure. Each method decides what a code-19 failure
    /// means in its own context, such as a taken name when creating or renaming, or a vanished row
    /// when adding a song.
    /// </summary>
    private const int SqliteConstraintCode = 19;

    /// <summary>
    /// The correlated subquery counts each playlist's songs without a GROUP BY. Ordering by name
    /// and then id keeps the order stable, and LIMIT stops a list from going past MaxPlaylists.
    /// </summary>
    private const string SelectPlaylistsSql = """
        SELECT p.id, p.name, (SELECT COUNT(*) FROM playlist_songs ps WHERE ps.playlist_id = p.id)
        FROM playlists p
        ORDER BY p.name, p.id
        LIMIT @limit;
        """;

    /// <summary>
    /// The INSERT draws its row from a SELECT whose WHERE fails once MaxPlaylists rows exist. The
    /// cap check and the insert are therefore one statement, and a full table shows up as zero
    /// affected rows rather than as an error. created_utc and updated_utc start out equal.
    /// </summary>
    private const string InsertPlaylistSql = """
        INSERT INTO playlists (name, created_utc, updated_utc)
        SELECT @name, @timestamp, @timestamp
        WHERE (SELECT COUNT(*) FROM playlists) < @maxPlaylists;
        """;

    /// <summary>
    /// last_insert_rowid() belongs to the connection, so it has to run on the same connection right
    /// after the insert.
    /// </summary>
    private const string LastInsertRowIdSql = "SELECT last_insert_rowid();";

    private const string RenamePlaylistSql = "UPDATE playlists SET name = @name, updated_utc = @timestamp WHERE id = @id;";

    private const string DeletePlaylistSql = "DELETE FROM playlists WHERE id = @id;";

    /// <summary>
    /// song_id breaks ties between equal positions, so the order stays the same from one read to
    /// the next.
    /// </summary>
    private const string SelectSongsSql = """
        SELECT s.id, s.title
        FROM playlist_songs ps
        JOIN songs s ON s.id = ps.song_id
        WHERE ps.playlist_id = @id
        ORDER BY ps.position, ps.song_id;
        """;

    private const string SelectMembershipSql = """
        SELECT COUNT(*), IFNULL(SUM(song_id = @songId), 0), IFNULL(MAX(position), 0)
        FROM playlist_songs WHERE playlist_id = @id;
        """;

    /// <summary>
    /// Both statements run as one command. Adding a song also moves the playlist's updated_utc.
    /// </summary>
    private const string InsertSongSql = """
        INSERT INTO playlist_songs (playlist_id, song_id, position, added_utc)
        VALUES (@id, @songId, @position, @timestamp);
        UPDATE playlists SET updated_utc = @timestamp WHERE id = @id;
        """;

    /// <summary>
    /// changes() reports the rows touched by the DELETE that just ran, so updated_utc moves only
    /// when a song was actually removed.
    /// </summary>
    private const string RemoveSongSql = """
        DELETE FROM playlist_songs WHERE playlist_id = @id AND song_id = @songId;
        UPDATE playlists SET updated_utc = @timestamp WHERE id = @id AND changes() > 0;
        """;

    private static readonly Error PlaylistMissing = new("playlist.missing", "That playlist is no longer there.");

    private static readonly Error StoreFailed = new("playlist.storage", "The playlist could not be saved. Try again.");

    private readonly MiletecDatabase _database;
    private readonly IClock _clock;
    private readonly ILogger<SqlitePlaylistRepository> _logger;

    public SqlitePlaylistRepository(MiletecDatabase database, IClock clock, ILogger<SqlitePlaylistRepository> logger)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Playlist>> ListAsync(CancellationToken cancellationToken)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = SelectPlaylistsSql;
        // The limit is bound as a parameter, so it always matches the constant used for creation.
        command.Parameters.Add("@limit", SqliteType.Integer).Value = MaxPlaylists;

        var playlists = new List<Playlist>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            playlists.Add(new Playlist(reader.GetInt64(0), reader.GetString(1), SqliteReaderExtensions.GetClampedInt32(reader, 2)));
        }

        return playlists;
    }

    /// <inheritdoc />
    public async Task<Result<long>> CreateAsync(string name, CancellationToken cancellationToken)
    {
        var cleaned = PlaylistValidation.CleanName(name);
        if (cleaned.IsFailure)
        {
            return Result<long>.Failure(cleaned.Error);
        }

        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = InsertPlaylistSql;
            command.Parameters.Add("@name", SqliteType.Text).Value = cleaned.Value;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();
            command.Parameters.Add("@maxPlaylists", SqliteType.Integer).Value = MaxPlaylists;
            // A name clash throws a constraint error instead of affecting zero rows. Zero rows can
            // therefore only mean the WHERE cap stopped the insert.
            if (await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
            {
                return Result<long>.Failure(PlaylistValidation.PlaylistLimitReached);
            }

            await using var idCommand = connection.CreateCommand();
            idCommand.CommandText = LastInsertRowIdSql;
            // The scalar comes back boxed, and Convert.ToInt64 unboxes it to the new row's id.
            var id = Convert.ToInt64(await idCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
            LogMessages.LogPlaylistCreated(_logger, id);
            return Result<long>.Success(id);
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SqliteConstraintCode)
        {
            // On this insert the constraint error is read as the unique name column refusing a
            // duplicate.
            return Result<long>.Failure(PlaylistValidation.NameTaken);
        }
        catch (SqliteException exception)
        {
            LogMessages.LogPlaylistChangeSaveFailed(_logger, exception);
            return Result<long>.Failure(StoreFailed);
        }
    }

    /// <inheritdoc />
    public async Task<Result> RenameAsync(long playlistId, string name, CancellationToken cancellationToken)
    {
        var cleaned = PlaylistValidation.CleanName(name);
        if (cleaned.IsFailure)
        {
            return Result.Failure(cleaned.Error);
        }

        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = RenamePlaylistSql;
            command.Parameters.Add("@name", SqliteType.Text).Value = cleaned.Value;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();
            command.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;
            // Zero rows updated means no playlist has that id. Renaming a playlist to its current
            // name changes one row and succeeds, because it clashes with no other row.
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0
                ? Result.Failure(PlaylistMissing)
                : Result.Success();
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SqliteConstraintCode)
        {
            // Another playlist already holds the cleaned name.
            return Result.Failure(PlaylistValidation.NameTaken);
        }
        catch (SqliteException exception)
        {
            LogMessages.LogPlaylistChangeSaveFailed(_logger, exception);
            return Result.Failure(StoreFailed);
        }
    }

    /// <inheritdoc />
    public async Task<Result> DeleteAsync(long playlistId, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = DeletePlaylistSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;
            if (await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
            {
                // Zero rows deleted means the id was already gone. That is reported as missing,
                // not as success.
                return Result.Failure(PlaylistMissing);
            }

            LogMessages.LogPlaylistDeleted(_logger, playlistId);
            return Result.Success();
        }
        catch (SqliteException exception)
        {
            LogMessages.LogPlaylistChangeSaveFailed(_logger, exception);
            return Result.Failure(StoreFailed);
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<SongListItem>> ListSongsAsync(long playlistId, CancellationToken cancellationToken)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = SelectSongsSql;
        command.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;

        var songs = new List<SongListItem>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            songs.Add(new SongListItem(reader.GetInt64(0), reader.GetString(1)));
        }

        return songs;
    }

    /// <summary>
    /// Puts the song at the end of the playlist. A song already in it stays where it is; a playlist
    /// that is full says so.
    /// </summary>
    public async Task<Result> AddSongAsync(long playlistId, long songId, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            // The membership read and the insert share one transaction, so the insert commits only
            // together with the count and last position it was based on. The early returns below
            // dispose the transaction uncommitted, which writes nothing.
            await using var transaction = connection.BeginTransaction();

            long count, present, last;
            await using (var read = connection.CreateCommand())
            {
                read.Transaction = transaction;
                read.CommandText = SelectMembershipSql;
                read.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;
                read.Parameters.Add("@songId", SqliteType.Integer).Value = songId;
                await using var reader = await read.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                // The aggregate query always yields a row, so the result of ReadAsync needs no
                // check.
                await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                (count, present, last) = (reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2));
            }

            // Adding a song that is already present succeeds without a write, so the song keeps
            // its original position.
            if (present > 0)
            {
                return Result.Success();
            }

            // The cap is checked only for songs not yet in the playlist. Re-adding an existing
            // song in a full playlist still succeeds.
            if (count >= MaxSongsPerPlaylist)
            {
                return Result.Failure(PlaylistValidation.SongLimitReached);
            }

            await using (var insert = connection.CreateCommand())
            {
                insert.Transaction = transaction;
                insert.CommandText = InsertSongSql;
                insert.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;
                insert.Parameters.Add("@songId", SqliteType.Integer).Value = songId;
                // The new song goes one past the highest position, not the count, because removals
                // leave gaps. Positions 1, 2 and 5 give 6, and an empty playlist gives 1.
                insert.Parameters.Add("@position", SqliteType.Integer).Value = last + 1;
                insert.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();
                await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            // Only this commit makes the insert and the updated_utc change permanent together.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            LogMessages.LogSongAddedToPlaylist(_logger, playlistId, songId);
            return Result.Success();
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode == SqliteConstraintCode)
        {
            // The playlist or the song was deleted in the meantime.
            return Result.Failure(PlaylistMissing);
        }
        catch (SqliteException exception)
        {
            LogMessages.LogPlaylistChangeSaveFailed(_logger, exception);
            return Result.Failure(StoreFailed);
        }
    }

    /// <inheritdoc />
    public async Task<Result> RemoveSongAsync(long playlistId, long songId, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = RemoveSongSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = playlistId;
            command.Parameters.Add("@songId", SqliteType.Integer).Value = songId;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();
            // The affected-row count is ignored, so removing a song that isn't in the playlist, or
            // one from a missing playlist, still returns success.
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return Result.Success();
        }
        catch (SqliteException exception)
        {
            LogMessages.LogPlaylistChangeSaveFailed(_logger, exception);
            return Result.Failure(StoreFailed);
        }
    }

    /// <summary>
    /// The round-trip "O" format with the invariant culture gives the same text layout on every
    /// machine, whatever its regional settings.
    /// </summary>
    private string Now() => _clock.UtcNow.ToString("O", CultureInfo.InvariantCulture);
}
