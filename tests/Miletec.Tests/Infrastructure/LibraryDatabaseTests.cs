/*
 * Exercises MiletecDatabase, the settings store and the log factory against a temporary library
 * folder. A new database is migrated to SchemaVersion in WAL mode and checks clean when opened
 * again. A file whose user_version is newer is refused, and a zero-filled file is reported
 * damaged. Settings are overwritten by key and deleted with a null value. Logging writes an
 * Information line to a file in the logs folder.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Infrastructure.Logging;
using Miletec.Infrastructure.Storage.Sqlite;
using Serilog.Events;

namespace Miletec.Tests.Infrastructure;

public sealed class LibraryDatabaseTests
{
    [Fact]
    public async Task A_new_library_is_migrated_to_the_current_version_and_reopens()
    {
        using var library = new TempLibrary();

        Assert.True((await library.Database.CheckAsync(CancellationToken.None)).IsSuccess);
        // user_version holds the schema version the migration wrote.
        Assert.Equal((long)MiletecDatabase.SchemaVersion, await library.ScalarAsync("PRAGMA user_version;"));
        Assert.Equal("wal", await library.ScalarAsync("PRAGMA journal_mode;"));
        // The migration's Multiview, and the sound-alike trigger that needs miletec_sounds on the connection.
        Assert.Equal(1L, await library.ScalarAsync("SELECT COUNT(*) FROM screens WHERE kind = 'Multiview';"));
        await library.ScalarAsync("INSERT INTO songs (title, lyrics, created_utc, updated_utc) VALUES ('Amazing grace', 'how sweet', 'x', 'x');");

        // A second MiletecDatabase over the same paths checks clean. songs_sounds holds the one
        // row the trigger wrote for the song inserted above.
        using var reopened = new MiletecDatabase(library.Paths, TempLibrary.Log<MiletecDatabase>());
        Assert.True((await reopened.CheckAsync(CancellationToken.None)).IsSuccess);
        await using var connection = await reopened.OpenAsync(CancellationToken.None);
        await using var count = connection.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM songs_sounds;";
        Assert.Equal(1L, await count.ExecuteScalarAsync());
    }

    [Fact]
    public async Task A_library_from_a_newer_program_is_refused_and_a_damaged_one_reported()
    {
        using var library = new TempLibrary();
        // No pooling, so the raw handle is released before the database checks the file.
        await using (var raw = new SqliteConnection($"Data Source={library.Paths.DatabaseFile};Pooling=False"))
        {
            await raw.OpenAsync();
            await using var command = raw.CreateCommand();
            // One above SchemaVersion, the way a later program would leave the file.
            command.CommandText = $"PRAGMA user_version = {MiletecDatabase.SchemaVersion + 1};";
            await command.ExecuteNonQueryAsync();
        }

        var tooNew = await library.Database.CheckAsync(CancellationToken.None);
        Assert.Equal(LibraryErrors.TooNew.Code, tooNew.Error.Code);
        // CheckAsync reports the refusal as an error, while OpenAsync throws
        // LibraryRefusedException.
        await Assert.ThrowsAsync<LibraryRefusedException>(() => library.Database.OpenAsync(CancellationToken.None));

        using var damaged = new TempLibrary();
        // 8,192 zero bytes lack the SQLite file header, so the check reports Damaged.
        await File.WriteAllBytesAsync(damaged.Paths.DatabaseFile, new byte[8192]);
        Assert.Equal(LibraryErrors.Damaged.Code, (await damaged.Database.CheckAsync(CancellationToken.None)).Error.Code);
    }

    [Fact]
    public async Task Settings_are_set_listed_and_deleted()
    {
        using var library = new TempLibrary();

        Assert.True((await library.Settings.SetAsync("remote.enabled", "1", CancellationToken.None)).IsSuccess);
        // Setting an existing key overwrites it: the list holds "0", not two entries.
        Assert.True((await library.Settings.SetAsync("remote.enabled", "0", CancellationToken.None)).IsSuccess);
        Assert.Equal("0", (await library.Settings.ListAsync(CancellationToken.None))["remote.enabled"]);

        // A null value deletes the key, so the list is empty again.
        Assert.True((await library.Settings.SetAsync("remote.enabled", null, CancellationToken.None)).IsSuccess);
        Assert.Empty(await library.Settings.ListAsync(CancellationToken.None));
        // A blank key is refused.
        Assert.True((await library.Settings.SetAsync(" ", "1", CancellationToken.None)).IsFailure);
    }

    [Fact]
    public void The_log_is_written_to_a_file_in_the_logs_folder()
    {
        using var library = new TempLibrary();

        // Disposing the factory flushes the file sink before the file is read below.
        using (var factory = MiletecLoggerFactory.Create(library.Paths, LogEventLevel.Information))
        {
            factory.CreateLogger("Test").LogInformation("Library opened for {Church}", "St Thomas");
        }

        var file = Assert.Single(Directory.GetFiles(library.Paths.LogsDirectory, "miletec-*.log"));
        var written = File.ReadAllText(file);
        // The Information level is written as [INF], and the templated value appears in the text.
        Assert.Contains("[INF] Library opened for", written);
        Assert.Contains("St Thomas", written);
    }
}
