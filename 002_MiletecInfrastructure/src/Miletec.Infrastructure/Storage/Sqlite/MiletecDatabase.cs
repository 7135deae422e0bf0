using System.Runtime.ExceptionServices;
using Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using SQLitePCL;
using System.Data.Common;
using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>
/// The single owner of the library's database.
/// </summary>
/// <remarks>
/// Connections are opened per call and pooled by the provider.
/// </remarks>
public sealed class MiletecDatabase : Miletec.Core.Abstractions.ILibraryHealth, System.IDisposable
{
    /// <summary>
    /// The version recorded in SQLite's <c>user_version</c> header slot.
    /// </summary>
    public const int SchemaVersion = 28;

    /// <summary>
    /// Migration to version 1. NOCASE on title and author makes ordering and equality
    /// case-insensitive for ASCII letters. AUTOINCREMENT stops ids of deleted songs from being
    /// reused, so an id held elsewhere never points at a different song.
    /// </summary>
    private const string CreateSongs = """
        CREATE TABLE IF NOT EXISTS songs (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            title       TEXT    NOT NULL COLLATE NOCASE,
            lyrics      TEXT    NOT NULL,
            author      TEXT        NULL COLLATE NOCASE,
            tempo       INTEGER     NULL,
            chord       TEXT        NULL,
            notes       TEXT        NULL,
            created_utc TEXT    NOT NULL,
            updated_utc TEXT    NOT NULL
        );

        -- Covers the list query end to end: ordering, keyset seek and the projection,
        -- so paging a million titles never touches the lyric column.
        CREATE INDEX IF NOT EXISTS ix_songs_title_id ON songs (title, id);

        PRAGMA user_version = 1;
        """;

    /// <summary>
    /// Migration to version 2. The two ON DELETE CASCADE clauses only take effect because the
    /// connection string sets ForeignKeys. The composite primary key rejects a second row for the
    /// same playlist and song, and the UNIQUE NOCASE name rejects "Morning" next to "morning".
    /// </summary>
    private const string CreatePlaylists = """
        CREATE TABLE IF NOT EXISTS playlists (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            name        TEXT    NOT NULL COLLATE NOCASE UNIQUE,
            created_utc TEXT    NOT NULL,
            updated_utc TEXT    NOT NULL
        );

        -- Membership. A song may sit in many playlists but only once in each, and deleting either
        -- side clears the link, so a deleted song cannot linger in a service order.
        CREATE TABLE IF NOT EXISTS playlist_songs (
            playlist_id INTEGER NOT NULL REFERENCES playlists (id) ON DELETE CASCADE,
            song_id     INTEGER NOT NULL REFERENCES songs (id)     ON DELETE CASCADE,
            position    INTEGER NOT NULL,
            added_utc   TEXT    NOT NULL,
            PRIMARY KEY (playlist_id, song_id)
        );

        -- Covers "the songs of this playlist, in service order".
        CREATE INDEX IF NOT EXISTS ix_playlist_songs_order ON playlist_songs (playlist_id, position, song_id);

        CREATE INDEX IF NOT EXISTS ix_playlists_name ON playlists (name, id);

        PRAGMA user_version = 2;
        """;

    /// <summary>
    /// Migration to version 3. canvas_width and canvas_height are the design size in the screen's
    /// own pixels, and position orders the screen list.
    /// </summary>
    private const string CreateScreens = """
        -- An output surface the operator designs. The canvas is held in its own pixels; a display
        -- of any resolution shows the same composition, scaled.
        CREATE TABLE IF NOT EXISTS screens (
            id            INTEGER PRIMARY KEY AUTOINCREMENT,
            name          TEXT    NOT NULL COLLATE NOCASE UNIQUE,
            canvas_width  INTEGER NOT NULL,
            canvas_height INTEGER NOT NULL,
            position      INTEGER NOT NULL,
            created_utc   TEXT    NOT NULL,
            updated_utc   TEXT    NOT NULL
        );

        -- Covers "the screens, in the order they were added".
        CREATE INDEX IF NOT EXISTS ix_screens_position ON screens (position, id);

        PRAGMA user_version = 3;
        """;

    /// <summary>
    /// Migration to version 4. UNIQUE (screen_id, kind) allows at most one widget of each kind per
    /// screen, which is why the later data migrations that insert widgets guard themselves with NOT
    /// EXISTS.
    /// </summary>
    private const string CreateScreenWidgets = """
        -- Widgets placed on a screen's canvas. Geometry is in canvas pixels, so a layout is
        -- independent of the display it eventually reaches.
        CREATE TABLE IF NOT EXISTS screen_widgets (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            screen_id   INTEGER NOT NULL REFERENCES screens (id) ON DELETE CASCADE,
            kind        TEXT    NOT NULL,
            x           INTEGER NOT NULL,
            y           INTEGER NOT NULL,
            width       INTEGER NOT NULL,
            height      INTEGER NOT NULL,
            created_utc TEXT    NOT NULL,
            updated_utc TEXT    NOT NULL,
            UNIQUE (screen_id, kind)
        );

        -- Covers "the widgets on this canvas".
        CREATE INDEX IF NOT EXISTS ix_screen_widgets_screen ON screen_widgets (screen_id, id);

        PRAGMA user_version = 4;
        """;

    /// <summary>
    /// Migration to version 5. SQLite only accepts ADD COLUMN ... NOT NULL with a non-null default,
    /// and every existing widget takes that default; for example text_opacity reads 1.0 and
    /// background_opacity 0.0 until edited. outline_color is the only nullable style column.
    /// </summary>
    private const string AddWidgetTextStyle = """
        ALTER TABLE screen_widgets ADD COLUMN font_family        TEXT    NOT NULL DEFAULT 'Segoe UI';
        ALTER TABLE screen_widgets ADD COLUMN font_weight        INTEGER NOT NULL DEFAULT 600;
        ALTER TABLE screen_widgets ADD COLUMN is_italic          INTEGER NOT NULL DEFAULT 0;
        ALTER TABLE screen_widgets ADD COLUMN text_color         TEXT    NOT NULL DEFAULT '#FFFFFF';
        ALTER TABLE screen_widgets ADD COLUMN text_opacity       REAL    NOT NULL DEFAULT 1.0;
        ALTER TABLE screen_widgets ADD COLUMN background_color   TEXT    NOT NULL DEFAULT '#000000';
        ALTER TABLE screen_widgets ADD COLUMN background_opacity REAL    NOT NULL DEFAULT 0.0;
        ALTER TABLE screen_widgets ADD COLUMN outline_color      TEXT        NULL;
        ALTER TABLE screen_widgets ADD COLUMN shadow_depth       REAL    NOT NULL DEFAULT 0.0;
        ALTER TABLE screen_widgets ADD COLUMN capitalization     TEXT    NOT NULL DEFAULT 'None';
        ALTER TABLE screen_widgets ADD COLUMN line_height        REAL    NOT NULL DEFAULT 1.2;
        ALTER TABLE screen_widgets ADD COLUMN letter_spacing     REAL    NOT NULL DEFAULT 0.0;
        ALTER TABLE screen_widgets ADD COLUMN text_alignment     TEXT    NOT NULL DEFAULT 'Center';

        PRAGMA user_version = 5;
        """;

    /// <summary>
    /// Migration to version 6. Deleting a category cascades to its items. Deleting an item sets
    /// screens.background_item_id to NULL, so the screen stays and loses only its background.
    /// Existing widgets get uses_background = 0.
    /// </summary>
    private const string CreateBackgrounds = """
        CREATE TABLE IF NOT EXISTS background_categories (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            name        TEXT    NOT NULL COLLATE NOCASE UNIQUE,
            position    INTEGER NOT NULL,
            created_utc TEXT    NOT NULL
        );

        CREATE INDEX IF NOT EXISTS ix_background_categories_position
            ON background_categories (position, id);

        -- file_name is the name of Miletec's own copy inside its media directory. The path the
        -- operator picked is never stored, so nothing from outside can be read back as a path.
        CREATE TABLE IF NOT EXISTS background_items (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            category_id INTEGER NOT NULL REFERENCES background_categories (id) ON DELETE CASCADE,
            name        TEXT    NOT NULL,
            kind        TEXT    NOT NULL,
            file_name   TEXT    NOT NULL,
            size_bytes  INTEGER NOT NULL,
            added_utc   TEXT    NOT NULL
        );

        -- Covers "the backgrounds in this category, in the order they were added".
        CREATE INDEX IF NOT EXISTS ix_background_items_category
            ON background_items (category_id, id);

        ALTER TABLE screens ADD COLUMN background_item_id INTEGER NULL
            REFERENCES background_items (id) ON DELETE SET NULL;

        ALTER TABLE screen_widgets ADD COLUMN uses_background INTEGER NOT NULL DEFAULT 0;

        PRAGMA user_version = 6;
        """;

    /// <summary>
    /// Migration to version 7; every existing widget gets the 'Crop' fit.
    /// </summary>
    private const string AddBackgroundFit = """
        ALTER TABLE screen_widgets ADD COLUMN background_fit TEXT NOT NULL DEFAULT 'Crop';

        PRAGMA user_version = 7;
        """;

    /// <summary>
    /// Migration to version 8. The partial unique index stops two screens from claiming the same
    /// display_id, while any number of screens may have none.
    /// </summary>
    private const string AddScreenDisplay = """
        ALTER TABLE screens ADD COLUMN display_id TEXT NULL;

        CREATE UNIQUE INDEX IF NOT EXISTS ux_screens_display
            ON screens (display_id) WHERE display_id IS NOT NULL;

        PRAGMA user_version = 8;
        """;

    /// <summary>
    /// Migration to version 9. This is an external-content FTS5 table whose rowid is songs.id,
    /// filled once from the existing rows and then kept in step by triggers. FTS5's 'delete'
    /// command must receive the values that were indexed, so every side applies the same
    /// IFNULL(author, ''). An update is a delete of the old values followed by an insert of the new
    /// ones.
    /// </summary>
    private const string CreateSongSearch = """
        CREATE VIRTUAL TABLE IF NOT EXISTS songs_search USING fts5(
            title,
            lyrics,
            author,
            content='songs',
            content_rowid='id',
            tokenize='unicode61 remove_diacritics 2'
        );

        INSERT INTO songs_search (rowid, title, lyrics, author)
            SELECT id, title, lyrics, IFNULL(author, '') FROM songs;

        CREATE TRIGGER IF NOT EXISTS songs_search_insert AFTER INSERT ON songs BEGIN
            INSERT INTO songs_search (rowid, title, lyrics, author)
                VALUES (new.id, new.title, new.lyrics, IFNULL(new.author, ''));
        END;

        CREATE TRIGGER IF NOT EXISTS songs_search_delete AFTER DELETE ON songs BEGIN
            INSERT INTO songs_search (songs_search, rowid, title, lyrics, author)
                VALUES ('delete', old.id, old.title, old.lyrics, IFNULL(old.author, ''));
        END;

        CREATE TRIGGER IF NOT EXISTS songs_search_update AFTER UPDATE ON songs BEGIN
            INSERT INTO songs_search (songs_search, rowid, title, lyrics, author)
                VALUES ('delete', old.id, old.title, old.lyrics, IFNULL(old.author, ''));
            INSERT INTO songs_search (rowid, title, lyrics, author)
                VALUES (new.id, new.title, new.lyrics, IFNULL(new.author, ''));
        END;

        PRAGMA user_version = 9;
        """;

    /// <summary>
    /// Migration to version 10. font_size starts at 0 for every widget. Each padding is then
    /// overwritten with 6% of the widget's shorter side; a 1600 by 200 widget gets 200 * 0.06 = 12
    /// on all four sides, so the default of 24 only survives the ALTER itself.
    /// </summary>
    private const string AddFontSizeAndPadding = """
        ALTER TABLE screen_widgets ADD COLUMN font_size      REAL NOT NULL DEFAULT 0;
        ALTER TABLE screen_widgets ADD COLUMN padding_top    REAL NOT NULL DEFAULT 24;
        ALTER TABLE screen_widgets ADD COLUMN padding_right  REAL NOT NULL DEFAULT 24;
        ALTER TABLE screen_widgets ADD COLUMN padding_bottom REAL NOT NULL DEFAULT 24;
        ALTER TABLE screen_widgets ADD COLUMN padding_left   REAL NOT NULL DEFAULT 24;

        UPDATE screen_widgets
        SET padding_top    = MIN(width, height) * 0.06,
            padding_right  = MIN(width, height) * 0.06,
            padding_bottom = MIN(width, height) * 0.06,
            padding_left   = MIN(width, height) * 0.06;

        PRAGMA user_version = 10;
        """;

    /// <summary>
    /// Migration to version 11. Adds the quality column, then gives each screen that lacks one an
    /// 'NdiOutput' widget at zero position and size, timestamped in ISO 8601 UTC with milliseconds.
    /// The NOT EXISTS guard keeps the insert within the UNIQUE (screen_id, kind) rule.
    /// </summary>
    private const string AddNdiOutputWidgets = """
        ALTER TABLE screen_widgets ADD COLUMN ndi_quality TEXT NOT NULL DEFAULT 'Auto';

        INSERT INTO screen_widgets (screen_id, kind, x, y, width, height, created_utc, updated_utc)
        SELECT screens.id,
               'NdiOutput',
               0, 0, 0, 0,
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now'),
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now')
        FROM screens
        WHERE NOT EXISTS (
            SELECT 1 FROM screen_widgets existing
            WHERE existing.screen_id = screens.id AND existing.kind = 'NdiOutput'
        );

        PRAGMA user_version = 11;
        """;

    /// <summary>
    /// Migration to version 12; every existing widget starts enabled (1).
    /// </summary>
    private const string AddNdiEnabled = """
        ALTER TABLE screen_widgets ADD COLUMN ndi_enabled INTEGER NOT NULL DEFAULT 1;

        PRAGMA user_version = 12;
        """;

    /// <summary>
    /// Migration to version 13. WITHOUT ROWID stores rows keyed directly by the text key, and a
    /// second row with the same key is rejected.
    /// </summary>
    private const string CreateSettings = """
        CREATE TABLE IF NOT EXISTS settings (
            key         TEXT NOT NULL PRIMARY KEY,
            value       TEXT NOT NULL,
            updated_utc TEXT NOT NULL
        ) WITHOUT ROWID;

        PRAGMA user_version = 13;
        """;

    /// <summary>
    /// Migration to version 14; existing widgets start with 0.
    /// </summary>
    private const string AddNdiTransparent = """
        ALTER TABLE screen_widgets ADD COLUMN ndi_transparent INTEGER NOT NULL DEFAULT 0;

        PRAGMA user_version = 14;
        """;

    /// <summary>
    /// Migration to version 15. The device names default to empty text and camera_fit defaults to
    /// 'Crop'. Video starts on (1) and audio off (0).
    /// </summary>
    private const string AddCameraSettings = """
        ALTER TABLE screen_widgets ADD COLUMN camera_video_device TEXT NOT NULL DEFAULT '';
        ALTER TABLE screen_widgets ADD COLUMN camera_audio_device TEXT NOT NULL DEFAULT '';
        ALTER TABLE screen_widgets ADD COLUMN camera_video INTEGER NOT NULL DEFAULT 1;
        ALTER TABLE screen_widgets ADD COLUMN camera_audio INTEGER NOT NULL DEFAULT 0;
        ALTER TABLE screen_widgets ADD COLUMN camera_fit TEXT NOT NULL DEFAULT 'Crop';

        PRAGMA user_version = 15;
        """;

    /// <summary>
    /// Migration to version 16. Adds a 'VerseReference' widget only to screens that already show a
    /// current or next verse and have none yet. Geometry is a fraction of the canvas, rounded: on
    /// 1920 by 1080 it is x 154 (153.6), y 162, width 1613 (1612.8) and height 97 (97.2).
    /// </summary>
    private const string AddVerseReferenceWidgets = """
        INSERT INTO screen_widgets (screen_id, kind, x, y, width, height, created_utc, updated_utc)
        SELECT screens.id,
               'VerseReference',
               CAST(ROUND(screens.canvas_width * 0.08) AS INTEGER),
               CAST(ROUND(screens.canvas_height * 0.15) AS INTEGER),
               CAST(ROUND(screens.canvas_width * 0.84) AS INTEGER),
               CAST(ROUND(screens.canvas_height * 0.09) AS INTEGER),
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now'),
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now')
        FROM screens
        WHERE EXISTS (
            SELECT 1 FROM screen_widgets verse
            WHERE verse.screen_id = screens.id AND verse.kind IN ('CurrentVerse', 'NextVerse')
        )
        AND NOT EXISTS (
            SELECT 1 FROM screen_widgets existing
            WHERE existing.screen_id = screens.id AND existing.kind = 'VerseReference'
        );

        PRAGMA user_version = 16;
        """;

    /// <summary>
    /// Migration to version 17; existing widgets count as placed (1) and get an outline width of 6.
    /// </summary>
    private const string AddPlacementAndOutlineWidth = """
        ALTER TABLE screen_widgets ADD COLUMN is_placed     INTEGER NOT NULL DEFAULT 1;
        ALTER TABLE screen_widgets ADD COLUMN outline_width REAL    NOT NULL DEFAULT 6;

        PRAGMA user_version = 17;
        """;

    /// <summary>
    /// Migration to version 18. Creates a plain FTS5 table with an ascii tokenizer over the text
    /// that miletec_sounds returns for title, lyrics and author joined by spaces. A NULL joined
    /// with || would null the whole text, so author goes through IFNULL, while title and lyrics are
    /// NOT NULL. The update trigger fires only when one of those three columns changes. Every
    /// trigger calls miletec_sounds, so any connection that writes songs needs the function
    /// registered.
    /// </summary>
    private const string CreateSongSounds = """
        CREATE VIRTUAL TABLE IF NOT EXISTS songs_sounds USING fts5(words, tokenize='ascii');

        INSERT INTO songs_sounds (rowid, words)
            SELECT id, miletec_sounds(title || ' ' || lyrics || ' ' || IFNULL(author, '')) FROM songs;

        CREATE TRIGGER IF NOT EXISTS songs_sounds_insert AFTER INSERT ON songs BEGIN
            INSERT INTO songs_sounds (rowid, words)
                VALUES (new.id, miletec_sounds(new.title || ' ' || new.lyrics || ' ' || IFNULL(new.author, '')));
        END;

        CREATE TRIGGER IF NOT EXISTS songs_sounds_delete AFTER DELETE ON songs BEGIN
            DELETE FROM songs_sounds WHERE rowid = old.id;
        END;

        CREATE TRIGGER IF NOT EXISTS songs_sounds_update AFTER UPDATE OF title, lyrics, author ON songs BEGIN
            DELETE FROM songs_sounds WHERE rowid = old.id;
            INSERT INTO songs_sounds (rowid, words)
                VALUES (new.id, miletec_sounds(new.title || ' ' || new.lyrics || ' ' || IFNULL(new.author, '')));
        END;

        PRAGMA user_version = 18;
        """;

    /// <summary>
    /// Migration to version 19. Empties songs_sounds and recomputes every row with the
    /// miletec_sounds registered on the running connection, so the stored words match what
    /// ReduceSounds returns now.
    /// </summary>
    private const string RebuildSongSounds = """
        DELETE FROM songs_sounds;

        INSERT INTO songs_sounds (rowid, words)
            SELECT id, miletec_sounds(title || ' ' || lyrics || ' ' || IFNULL(author, '')) FROM songs;

        PRAGMA user_version = 19;
        """;

    /// <summary>
    /// Migration to version 20. The CHECK constraints reject any kind other than Image, Video or
    /// Audio and any size of zero or less. file_name is unique across all categories, and deleting
    /// a category cascades to its assets.
    /// </summary>
    private const string CreateMediaLibrary = """
        CREATE TABLE IF NOT EXISTS media_categories (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            name        TEXT    NOT NULL COLLATE NOCASE UNIQUE,
            created_utc TEXT    NOT NULL
        );

        CREATE TABLE IF NOT EXISTS media_assets (
            id          INTEGER PRIMARY KEY AUTOINCREMENT,
            category_id INTEGER NOT NULL REFERENCES media_categories (id) ON DELETE CASCADE,
            name        TEXT    NOT NULL,
            kind        TEXT    NOT NULL CHECK (kind IN ('Image', 'Video', 'Audio')),
            file_name   TEXT    NOT NULL UNIQUE,
            size_bytes  INTEGER NOT NULL CHECK (size_bytes > 0),
            added_utc   TEXT    NOT NULL
        );

        -- Covers "this category's files, by name".
        CREATE INDEX IF NOT EXISTS ix_media_assets_category ON media_assets (category_id, name COLLATE NOCASE, id);

        PRAGMA user_version = 20;
        """;

    /// <summary>
    /// Migration to version 21; the same rebuild as version 19, run again so every row is
    /// recomputed with the current reduction.
    /// </summary>
    private const string RebuildSongSoundsAgain = """
        DELETE FROM songs_sounds;

        INSERT INTO songs_sounds (rowid, words)
            SELECT id, miletec_sounds(title || ' ' || lyrics || ' ' || IFNULL(author, '')) FROM songs;

        PRAGMA user_version = 21;
        """;

    /// <summary>
    /// Migration to version 22; every existing screen starts with the icon 'None'.
    /// </summary>
    private const string AddScreenIcon = """
        ALTER TABLE screens ADD COLUMN icon TEXT NOT NULL DEFAULT 'None';

        PRAGMA user_version = 22;
        """;

    /// <summary>
    /// Migration to version 23. Names are matched after lower and trim, so " Stage Screen " gets
    /// 'Stage', and only screens still on 'None' are touched. The two output-widget updates split
    /// on IN and NOT IN, so each 'NdiOutput' widget ends up enabled exactly when its screen is
    /// 'LiveStream'.
    /// </summary>
    private const string AssignScreenIcons = """
        UPDATE screens SET icon = 'LiveStream'
        WHERE icon = 'None' AND lower(trim(name)) IN ('live stream', 'livestream', 'live stream screen', 'stream');

        UPDATE screens SET icon = 'Audience'
        WHERE icon = 'None' AND lower(trim(name)) IN ('audience', 'audience screen');

        UPDATE screens SET icon = 'Stage'
        WHERE icon = 'None' AND lower(trim(name)) IN ('stage', 'stage screen');

        UPDATE screen_widgets
        SET ndi_enabled = 0
        WHERE kind = 'NdiOutput'
          AND screen_id NOT IN (SELECT id FROM screens WHERE icon = 'LiveStream');

        UPDATE screen_widgets
        SET ndi_enabled = 1
        WHERE kind = 'NdiOutput'
          AND screen_id IN (SELECT id FROM screens WHERE icon = 'LiveStream');

        PRAGMA user_version = 23;
        """;

    /// <summary>
    /// Migration to version 24. The partial unique index allows at most one screen of kind
    /// 'Multiview', and the insert adds one only when none exists. Screen names are UNIQUE, and the
    /// name column's NOCASE collation makes the EXISTS test case-insensitive, so 'Miletec
    /// Multiview' is used when 'Multiview' is taken. The screen is 1920 by 1080 at position 0.
    /// </summary>
    private const string AddMultiview = """
        ALTER TABLE screens ADD COLUMN kind TEXT NOT NULL DEFAULT 'Designed';

        CREATE UNIQUE INDEX IF NOT EXISTS ux_screens_one_multiview ON screens (kind) WHERE kind = 'Multiview';

        INSERT INTO screens (name, canvas_width, canvas_height, position, icon, kind, created_utc, updated_utc)
        SELECT CASE WHEN EXISTS (SELECT 1 FROM screens WHERE name = 'Multiview') THEN 'Miletec Multiview' ELSE 'Multiview' END,
               1920,
               1080,
               0,
               'Multiview',
               'Multiview',
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now'),
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now')
        WHERE NOT EXISTS (SELECT 1 FROM screens WHERE kind = 'Multiview');

        PRAGMA user_version = 24;
        """;

    /// <summary>
    /// Migration to version 25; every existing screen gets a safe_margin of 5.
    /// </summary>
    private const string AddSafeMargin = """
        ALTER TABLE screens ADD COLUMN safe_margin REAL NOT NULL DEFAULT 5;

        PRAGMA user_version = 25;
        """;

    /// <summary>
    /// Migration to version 26. Each designed screen with the 'Audience' icon that has no 'Media'
    /// widget gets one covering its whole canvas with the 'Fit' fit; all other widget columns take
    /// their defaults.
    /// </summary>
    private const string AddAudienceMediaWidgets = """
        INSERT INTO screen_widgets (screen_id, kind, x, y, width, height, background_fit, created_utc, updated_utc)
        SELECT id,
               'Media',
               0,
               0,
               canvas_width,
               canvas_height,
               'Fit',
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now'),
               strftime('%Y-%m-%dT%H:%M:%fZ', 'now')
        FROM screens
        WHERE icon = 'Audience'
          AND kind = 'Designed'
          AND NOT EXISTS (SELECT 1 FROM screen_widgets WHERE screen_id = screens.id AND kind = 'Media');

        PRAGMA user_version = 26;
        """;

    /// <summary>
    /// Migration to version 27; existing widgets start with media audio on (1).
    /// </summary>
    private const string AddNdiMediaAudio = """
        ALTER TABLE screen_widgets ADD COLUMN ndi_media_audio INTEGER NOT NULL DEFAULT 1;

        PRAGMA user_version = 27;
        """;

    /// <summary>
    /// Migration to version 28, which must equal SchemaVersion; existing widgets start with media
    /// audio on (1).
    /// </summary>
    private const string AddMediaAudio = """
        ALTER TABLE screen_widgets ADD COLUMN media_audio INTEGER NOT NULL DEFAULT 1;

        PRAGMA user_version = 28;
        """;

    /// <summary>
    /// The name RegisterFunctionsAsync registers, which must match the name the SQL of migrations
    /// 18, 19 and 21 calls.
    /// </summary>
    private const string SoundsFunction = "miletec_sounds";

    /// <summary>SQLITE_INNOCUOUS.</summary>
    private const int SqliteInnocuous = 2097152;

    /// <summary>Every migration, in order; the one at index <c>n</c> takes the file to version <c>n + 1</c>.</summary>
    private static readonly string[] Migrations =
    [
        CreateSongs,
        CreatePlaylists,
        CreateScreens,
        CreateScreenWidgets,
        AddWidgetTextStyle,
        CreateBackgrounds,
        AddBackgroundFit,
        AddScreenDisplay,
        CreateSongSearch,
        AddFontSizeAndPadding,
        AddNdiOutputWidgets,
        AddNdiEnabled,
        CreateSettings,
        AddNdiTransparent,
        AddCameraSettings,
        AddVerseReferenceWidgets,
        AddPlacementAndOutlineWidth,
        CreateSongSounds,
        RebuildSongSounds,
        CreateMediaLibrary,
        RebuildSongSoundsAgain,
        AddScreenIcon,
        AssignScreenIcons,
        AddMultiview,
        AddSafeMargin,
        AddAudienceMediaWidgets,
        AddNdiMediaAudio,
        AddMediaAudio,
    ];

    /// <summary>Guards the first open: migrations must finish before any query runs.</summary>
    private readonly SemaphoreSlim gate = new(initialCount: 1, maxCount: 1);

    /// <summary>
    /// Built once in the constructor; it is the key for both new connections and the pool that
    /// Dispose clears.
    /// </summary>
    private readonly string connectionString;
    /// <summary>
    /// Used by EnsureMigratedAsync and CheckAsync through the LogMessages helpers.
    /// </summary>
    private readonly ILogger<MiletecDatabase> logger;
    /// <summary>
    /// Read without the gate in OpenAsync as a fast path and set only after every migration has
    /// committed. Volatile makes a true written on one thread visible to the others.
    /// </summary>
    private volatile bool migrated;

    /// <summary>
    /// Creates the owner of the library's database.
    /// </summary>
    public MiletecDatabase(IAppPaths paths, ILogger<MiletecDatabase> logger)
    {
        // paths is only read here, to take the database file location.
        ArgumentNullException.ThrowIfNull(paths);
        // A null logger fails at construction rather than at the first log call.
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // ReadWriteCreate creates a missing file, which then reads user_version 0 and gets the
        // full migration run. ForeignKeys turns on the cascades and SET NULL rules in the schema.
        connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = paths.DatabaseFile,
            Mode = SqliteOpenMode.ReadWriteCreate,
            ForeignKeys = true,
            // The provider's pool holds idle, closed connections; it never holds a busy one.
            Pooling = true,
        }.ToString();
    }

    /// <summary>
    /// Opens and returns a connection, already migrated and with Miletec's functions registered.
    /// </summary>
    /// <remarks>
    /// The caller owns the connection and disposes it.
    /// </remarks>
    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        // Each call makes a fresh connection object; opening it may reuse a pooled native
        // connection for the same string.
        var connection = new SqliteConnection(connectionString);
        try
        {
            // A failure here, in registration or in migration lands in the catch below.
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            // This must come before anything else runs on the connection: migration 18 creates
            // triggers on songs that call "miletec_sounds", so a connection without the function
            // could not write a song.
            await RegisterFunctionsAsync(connection, cancellationToken).ConfigureAwait(false);

            // Once one caller has migrated the file, later connections skip the semaphore
            // entirely.
            if (!migrated)
            {
                // Runs on this same connection, which already has miletec_sounds registered, so
                // migrations 18, 19 and 21 can call it.
                await EnsureMigratedAsync(connection, cancellationToken).ConfigureAwait(false);
            }
        }
        catch
        {
            // A connection that failed to open or set up is disposed before the error goes on.
            await connection.DisposeAsync().ConfigureAwait(false);
            // The bare throw keeps the original exception and stack trace, for example the
            // LibraryRefusedException that CheckAsync looks for.
            throw;
        }

        // Returned open and set up; from here the caller disposes it.
        return connection;
    }

    /// <summary>
    /// Gives the connection the functions Miletec defines, before anything else runs on it.
    /// </summary>
    /// <remarks>
    /// <c>miletec_sounds</c> must be registered on every connection: the sound-alike table and its
    /// triggers, created by migration 18, call it whenever a song is written.
    /// </remarks>
    private static async Task RegisterFunctionsAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        // Deterministic and innocuous: it returns the same thing for the same words on every
        // connection, and has no side effects, so SQLite lets the schema's triggers call it.
        var rc = raw.sqlite3_create_function(
            connection.Handle,
            SoundsFunction,
            1,
            // SQLITE_DETERMINISTIC (0x800) | SQLITE_INNOCUOUS.
            raw.SQLITE_DETERMINISTIC | SqliteInnocuous,
            null,
            ReduceSounds);

        // Any code other than SQLITE_OK means the function is missing, so setup stops before the
        // connection is used.
        if (rc != raw.SQLITE_OK)
        {
            // OpenAsync's catch disposes the connection before this reaches the caller.
            throw new InvalidOperationException($"Miletec could not register the {SoundsFunction} function: SQLite returned code {rc}.");
        }

        // SQLITE_DBCONFIG_DEFENSIVE: no statement on this connection may deliberately corrupt
        // the file.
        raw.sqlite3_db_config(connection.Handle, raw.SQLITE_DBCONFIG_DEFENSIVE, 1, out _);

        // Runs the SQL text returned by StringTable.gc() with no transaction on every connection,
        // after the function and defensive mode are in place and before migration.
        await ExecuteInTransactionAsync(connection, null, StringTable.gc(), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The body of <c>miletec_sounds</c>: reduces its text to the sounds it is indexed by.</summary>
    private static void ReduceSounds(sqlite3_context ctx, object userData, sqlite3_value[] args)
    {
        // A SQL NULL argument reaches ReduceForIndex as a C# null; any other value is read as
        // UTF-8 text.
        var text = raw.sqlite3_value_type(args[0]) == raw.SQLITE_NULL
            ? null
            : raw.sqlite3_value_text(args[0]).utf8_to_string();

        // Whatever ReduceForIndex returns becomes the function's text result, which the sounds
        // triggers store as the indexed words.
        raw.sqlite3_result_text(ctx, IndicSounds.ReduceForIndex(text));
    }

    /// <summary>
    /// Applies every outstanding migration exactly once, in order.
    /// </summary>
    private async Task EnsureMigratedAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        // WaitAsync sits outside the try, so a wait cancelled before the slot is taken does not
        // release a slot it never held.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A second check under the gate: callers that queued while another caller migrated
            // return here without reading the version again.
            if (migrated) return;

            // 0 on a new file, otherwise the version of the last committed migration.
            var current = await ReadUserVersionAsync(connection, cancellationToken).ConfigureAwait(false);
            // For example, a file at 29 read by this code at 28 is refused before anything is
            // written.
            if (current > SchemaVersion)
            {
                // A newer version of the program wrote this file. Refusing is safer than guessing
                // which columns the rest of the code expects to find.
                LogMessages.LogLibrarySchemaTooNew(logger, current, SchemaVersion);
                // Propagates through OpenAsync, which disposes the connection, and CheckAsync
                // turns it into a failure carrying its Error. migrated stays false.
                throw new LibraryRefusedException(LibraryErrors.TooNew);
            }

            // A new file first gets its one-off setup, outside any transaction.
            if (current < 1) await ExecuteInTransactionAsync(connection, null, StringTable.gD(), cancellationToken).ConfigureAwait(false);

            // user_version is a signed 32-bit slot, so Math.Max treats a negative value as 0. A
            // file at 25 runs indices 25, 26 and 27 and reaches 28; a file at 28 skips the loop.
            for (var version = Math.Max(current, 0); version < Migrations.Length; version++)
            {
                // Each step commits alone. If one throws, its transaction rolls back, earlier
                // steps stay committed and migrated stays false, so the next OpenAsync resumes
                // from the recorded version.
                await ExecuteAsync(connection, Migrations[version], cancellationToken).ConfigureAwait(false);
                current = version + 1;
            }

            // Set only after every step succeeded, so OpenAsync stops entering the gate from here
            // on.
            migrated = true;
            // Logs the version reached, which is the version read when no step had to run.
            LogMessages.LogSchemaReady(logger, current);
        }
        finally
        {
            // Runs on success, on refusal and on failure, so a failed attempt never leaves later
            // callers waiting.
            gate.Release();
        }
    }

    /// <summary>Reads SQLite's own <c>user_version</c> header slot.</summary>
    private static async Task<int> ReadUserVersionAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        // Disposed asynchronously when the method returns.
        await using var command = connection.CreateCommand();
        // user_version is the 32-bit integer SQLite keeps in the file header.
        command.CommandText = "PRAGMA user_version;";
        // Integer results come back from Microsoft.Data.Sqlite as long.
        var value = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // Any other result type is read as 0, the value of a file that has never been migrated.
        return value is long version ? (int)version : 0;
    }

    /// <summary>Runs one SQL block inside a transaction of its own.</summary>
    private static async Task ExecuteAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        // If the block throws, disposal without commit rolls the transaction back.
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await ExecuteInTransactionAsync(connection, transaction, sql, cancellationToken).ConfigureAwait(false);
        // Commits the schema change and its version number as one unit.
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Runs one SQL block on an open connection, inside <paramref name="transaction"/> when there is one.</summary>
    private static async Task ExecuteInTransactionAsync(SqliteConnection connection, SqliteTransaction? transaction, string sql, CancellationToken cancellationToken)
    {
        // One command carries the whole multi-statement block, and ExecuteNonQueryAsync runs its
        // statements in turn.
        await using var command = connection.CreateCommand();
        // A null transaction leaves each statement in autocommit mode.
        command.Transaction = transaction;
        // The block is the migration text itself, without parameters.
        command.CommandText = sql;
        // The number of affected rows is not used.
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reports whether the database still recognises itself.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This opens a connection rather than reporting on what is already open: a healthy library
    /// must be able to hand a working connection to <i>anyone</i>, and proving that is the whole
    /// point of asking.
    /// </para>
    /// <para>
    /// <c>quick_check</c> is a linear scan, so this is not something to call from a paint or a
    /// paging loop.
    /// </para>
    /// </remarks>
    public async Task<Result> CheckAsync(CancellationToken cancellationToken)
    {
        // Every outcome ends in a Result; none of the caught exceptions leaves this method.
        try
        {
            // Goes through the same setup and migration as any caller, so a refused or
            // unmigratable file shows up here too.
            await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);

            // Runs on the connection just opened, after registration and migration.
            await using var check = connection.CreateCommand();
            // Asks SQLite to check the file's integrity.
            check.CommandText = "PRAGMA quick_check;";

            // A healthy file returns the single row "ok"; otherwise the first row holds a problem
            // description. A non-string result reads as null and also counts as damage.
            if (!string.Equals(await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string, "ok",
                StringComparison.Ordinal))
            {
                // No exception to attach, only the fact that the check did not return "ok".
                LogMessages.LogLibraryCheckFailed(logger, null);
                // Reported as damage, as for a corrupt file.
                return Result.Failure(LibraryErrors.Damaged);
            }

            // The connection and command are disposed when the method returns.
            return Result.Success();
        }
        catch (LibraryRefusedException refused)
        {
            // Carries the refusal's own error, such as LibraryErrors.TooNew, which
            // EnsureMigratedAsync has already logged.
            return Result.Failure(refused.Error);
        }
        catch (SqliteException exception) when (exception.SqliteErrorCode is raw.SQLITE_CORRUPT or raw.SQLITE_NOTADB)
        {
            // Only SQLITE_CORRUPT and SQLITE_NOTADB are read as damage; other SQLite errors fall
            // through to the last catch.
            LogMessages.LogLibraryCheckFailed(logger, exception);
            // Same result as a failed quick_check.
            return Result.Failure(LibraryErrors.Damaged);
        }
        catch (OperationCanceledException)
        {
            // A cancelled check is logged as unfinished and does not count as damage.
            LogMessages.LogLibraryCheckUnfinished(logger, null);
            // Success here means no damage was found, not that the check ran to the end.
            return Result.Success();
        }
        catch (Exception exception)
        {
            // Any other failure is logged with its exception as unfinished.
            LogMessages.LogLibraryCheckUnfinished(logger, exception);
            // As with cancellation, only corruption, refusal or a failed quick_check produces a
            // failure.
            return Result.Success();
        }
    }

    /// <summary>
    /// Clears this database's own connection pool and releases the gate.
    /// </summary>
    public void Dispose()
    {
        // ClearPool takes a connection only to find the pool for its connection string; this one
        // is never opened.
        using var connection = new SqliteConnection(connectionString);
        // Closes the idle pooled connections for this file.
        SqliteConnection.ClearPool(connection);
        // After this, a call that reaches EnsureMigratedAsync fails on the disposed semaphore.
        gate.Dispose();
    }
}
