/*
 * Stores the widgets placed on each screen in SQLite and reads them back for display. Every write
 * method opens its own connection from the database, runs one parameterised statement and turns
 * the outcome into a Result: zero affected rows become NotFound, and a SqliteException is logged
 * and becomes StorageFailed. Adding either inserts a row or restores one that was only flagged as
 * unplaced, and removing just clears that flag, so a widget's settings survive removal. Listing
 * reads the placed rows joined with their screen, clamps the numbers and normalises the style.
 * Every timestamp comes from the injected clock through Now.
 */
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>SQLite-backed <see cref="IScreenWidgetRepository"/>. Parameterised SQL only.</summary>
public sealed class SqliteScreenWidgetRepository : IScreenWidgetRepository
{
    /// <summary>
    /// Error values built once from the string table and shared by all calls. AddAsync picks
    /// between CanvasNotDesigned and AlreadyPlaced, and every method returns NotFound when no row
    /// is affected and StorageFailed on other SQLite errors.
    /// </summary>
    private static readonly Error CanvasNotDesigned = new(global::Localization.StringTable.GetString152(), global::Localization.StringTable.GetString149());
    private static readonly Error AlreadyPlaced = new(global::Localization.StringTable.GetString155(), global::Localization.StringTable.GetString156());
    private static readonly Error NotFound = new(global::Localization.StringTable.GetString153(), global::Localization.StringTable.GetString154());
    private static readonly Error StorageFailed = new(global::Localization.StringTable.GetString157(), global::Localization.StringTable.GetString158());

    /// <summary>
    /// Cap on the rows ListAsync returns for one screen.
    /// </summary>
    internal const int listLimit = 256;

    /// <summary>
    /// Used only to open a new connection in each call, so no connection is kept between calls.
    /// </summary>
    private readonly MiletecDatabase _database;
    /// <summary>
    /// Source of every created_utc and updated_utc value, through Now.
    /// </summary>
    private readonly IClock _clock;
    private readonly ILogger<SqliteScreenWidgetRepository> _logger;

    public SqliteScreenWidgetRepository(MiletecDatabase database, IClock clock, ILogger<SqliteScreenWidgetRepository> logger)
    {
        // Each dependency is checked at construction, so the methods never test for null.
        _database = database ?? throw new ArgumentNullException(nameof(database));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// INSERT ... SELECT with WHERE EXISTS produces no row unless the screen exists with kind
    /// 'Designed', so RETURNING yields nothing. On a (screen_id, kind) conflict, which needs a
    /// unique constraint on those columns, the old row is re-flagged only if it was unplaced. Its
    /// stored bounds, fit and style are kept, so the bounds passed in are ignored on restore. An
    /// already placed row fails the DO UPDATE WHERE and also returns nothing. The insert does not
    /// set is_placed, so a new row takes the column default.
    /// </summary>
    private const string InsertOrRestoreSql =
        """
        INSERT INTO screen_widgets (screen_id, kind, x, y, width, height, background_fit, created_utc, updated_utc)
        SELECT @screenId, @kind, @x, @y, @width, @height, @backgroundFit, @timestamp, @timestamp
        WHERE EXISTS (SELECT 1 FROM screens WHERE id = @screenId AND kind = 'Designed')
        ON CONFLICT (screen_id, kind) DO UPDATE
            SET is_placed = 1, updated_utc = excluded.updated_utc
            WHERE screen_widgets.is_placed = 0
        RETURNING id;
        """;

    /// <summary>
    /// EXISTS returns 1 or 0, which AddAsync uses to tell its two failure cases apart.
    /// </summary>
    private const string CanvasDesignedSql =
        "SELECT EXISTS (SELECT 1 FROM screens WHERE id = @screenId AND kind = 'Designed');";

    // Removal only clears the flag: bounds, background fit and output settings stay on the row for a later restore.
    private const string MarkUnplacedSql =
        """
        UPDATE screen_widgets
        SET is_placed = 0, updated_utc = @timestamp
        WHERE screen_id = @screenId AND kind = @kind AND is_placed = 1;
        """;

    /// <summary>
    /// Keyed by id alone, with no is_placed filter, so an unplaced row is still updated and
    /// reported as success.
    /// </summary>
    private const string UpdateBoundsSql =
        """
        UPDATE screen_widgets
        SET x = @x, y = @y, width = @width, height = @height, updated_utc = @timestamp
        WHERE id = @id;
        """;

    /// <summary>
    /// Overwrites every style column in one statement. A partial style change must therefore pass
    /// the full style.
    /// </summary>
    private const string UpdateStyleSql =
        """
        UPDATE screen_widgets
        SET font_family = @fontFamily,
            font_weight = @fontWeight,
            is_italic = @isItalic,
            text_color = @textColor,
            text_opacity = @textOpacity,
            background_color = @backgroundColor,
            background_opacity = @backgroundOpacity,
            outline_color = @outlineColor,
            shadow_depth = @shadowDepth,
            capitalization = @capitalization,
            line_height = @lineHeight,
            letter_spacing = @letterSpacing,
            text_alignment = @textAlignment,
            font_size = @fontSize,
            padding_top = @paddingTop,
            padding_right = @paddingRight,
            padding_bottom = @paddingBottom,
            padding_left = @paddingLeft,
            outline_width = @outlineWidth,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    /// <summary>
    /// Sets the background flag and fit together.
    /// </summary>
    private const string UpdateBackgroundSql =
        """
        UPDATE screen_widgets
        SET uses_background = @usesBackground,
            background_fit = @backgroundFit,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    /// <summary>
    /// Like the other NDI setters keyed by id alone, this updates a row of any kind.
    /// </summary>
    private const string UpdateNdiQualitySql =
        """
        UPDATE screen_widgets
        SET ndi_quality = @ndiQuality,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    private const string UpdateNdiEnabledSql =
        """
        UPDATE screen_widgets
        SET ndi_enabled = @ndiEnabled,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    private const string UpdateNdiTransparentSql =
        """
        UPDATE screen_widgets
        SET ndi_transparent = @ndiTransparent,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    /// <summary>
    /// The kind filter makes an id that is not an NdiOutput widget affect no rows, so the caller
    /// gets NotFound.
    /// </summary>
    private const string UpdateNdiMediaAudioSql =
        """
        UPDATE screen_widgets
        SET ndi_media_audio = @ndiMediaAudio,
            updated_utc = @timestamp
        WHERE id = @id AND kind = 'NdiOutput';
        """;

    /// <summary>
    /// Restricted to Media widgets. Any other kind affects no rows and yields NotFound.
    /// </summary>
    private const string UpdateMediaAudioSql =
        """
        UPDATE screen_widgets
        SET media_audio = @mediaAudio,
            updated_utc = @timestamp
        WHERE id = @id AND kind = 'Media';
        """;

    /// <summary>
    /// Writes both device names, both enable flags and the camera fit as one unit.
    /// </summary>
    private const string UpdateCameraSql =
        """
        UPDATE screen_widgets
        SET camera_video_device = @videoDevice,
            camera_audio_device = @audioDevice,
            camera_video = @video,
            camera_audio = @audio,
            camera_fit = @cameraFit,
            updated_utc = @timestamp
        WHERE id = @id;
        """;

    /// <summary>
    /// Returns the new or restored row id. When nothing is written, a second query decides which
    /// failure to report.
    /// </summary>
    public async Task<Result<long>> AddAsync(long screenId, WidgetKind kind, WidgetRect bounds, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = InsertOrRestoreSql;
            // The kind is stored as its enum name, which ListAsync parses back with
            // StoredName.TryRead.
            command.Parameters.Add("@screenId", SqliteType.Integer).Value = screenId;
            command.Parameters.Add("@kind", SqliteType.Text).Value = kind.ToString();
            command.Parameters.Add("@x", SqliteType.Integer).Value = bounds.X;
            command.Parameters.Add("@y", SqliteType.Integer).Value = bounds.Y;
            command.Parameters.Add("@width", SqliteType.Integer).Value = bounds.Width;
            command.Parameters.Add("@height", SqliteType.Integer).Value = bounds.Height;
            // The catalog's default fit is used only when a new row is inserted. A restore leaves
            // the stored background_fit untouched.
            command.Parameters.Add("@backgroundFit", SqliteType.Text).Value = WidgetCatalog.DefaultFit(kind).ToString();
            // One parameter fills both created_utc and updated_utc, so a new row starts with equal
            // values.
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var inserted = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // With RETURNING and no row written, ExecuteScalarAsync gives null. DBNull is checked
            // as well before converting.
            if (inserted is null || inserted is DBNull)
            {
                // Nothing written: either the widget is already placed on a designed screen, or the screen is not a designed one.
                await using var check = connection.CreateCommand();
                check.CommandText = CanvasDesignedSql;
                check.Parameters.Add("@screenId", SqliteType.Integer).Value = screenId;
                // Runs as a separate statement on the same connection. For example, if screen 7 is
                // designed and its widget is already placed, the insert returns nothing and this
                // returns 1, giving AlreadyPlaced. If screen 7 is missing or not designed, it
                // returns 0, giving CanvasNotDesigned.
                var designed = Convert.ToInt64(await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture) == 1;
                return Result<long>.Failure(designed ? AlreadyPlaced : CanvasNotDesigned);
            }

            // The id returned by RETURNING, for both a new row and a restored one.
            var id = Convert.ToInt64(inserted, CultureInfo.InvariantCulture);
            LogMessages.LogWidgetPlaced(_logger, id, screenId);
            return Result<long>.Success(id);
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
        {
            return Result<long>.Failure(AlreadyPlaced);
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result<long>.Failure(StorageFailed);
        }
    }

    /// <summary>
    /// Soft removal that only clears the flag. The row keeps its id, so a later AddAsync restores
    /// that same id.
    /// </summary>
    public async Task<Result> RemoveAsync(long screenId, WidgetKind kind, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = MarkUnplacedSql;
            command.Parameters.Add("@screenId", SqliteType.Integer).Value = screenId;
            command.Parameters.Add("@kind", SqliteType.Text).Value = kind.ToString();
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            // The update affects no row when the widget does not exist or is already unplaced.
            // Removing the same widget twice therefore gives NotFound the second time.
            if (affected == 0)
            {
                return Result.Failure(NotFound);
            }
            LogMessages.LogWidgetRemoved(_logger, screenId);
            return Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    /// <summary>
    /// Bounds are stored as given. Clamping to the canvas happens only when ListAsync reads them
    /// back.
    /// </summary>
    public async Task<Result> SaveBoundsAsync(long widgetId, WidgetRect bounds, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateBoundsSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@x", SqliteType.Integer).Value = bounds.X;
            command.Parameters.Add("@y", SqliteType.Integer).Value = bounds.Y;
            command.Parameters.Add("@width", SqliteType.Integer).Value = bounds.Width;
            command.Parameters.Add("@height", SqliteType.Integer).Value = bounds.Height;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            if (affected == 0)
            {
                return Result.Failure(NotFound);
            }
            return Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveStyleAsync(long widgetId, WidgetStyle style, CancellationToken cancellationToken)
    {
        // The null check comes before Normalize, and the normalised copy is what gets stored.
        // ReadStyle normalises again on read.
        ArgumentNullException.ThrowIfNull(style);
        var s = style.Normalize();
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateStyleSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@fontFamily", SqliteType.Text).Value = s.FontFamily;
            command.Parameters.Add("@fontWeight", SqliteType.Integer).Value = s.FontWeight;
            // Booleans are written as 0 or 1 and read back as any non-zero value.
            command.Parameters.Add("@isItalic", SqliteType.Integer).Value = s.IsItalic ? 1 : 0;
            command.Parameters.Add("@textColor", SqliteType.Text).Value = s.TextColor;
            command.Parameters.Add("@textOpacity", SqliteType.Real).Value = s.TextOpacity;
            command.Parameters.Add("@backgroundColor", SqliteType.Text).Value = s.BackgroundColor;
            command.Parameters.Add("@backgroundOpacity", SqliteType.Real).Value = s.BackgroundOpacity;
            // A missing outline colour becomes SQL NULL, which ReadStyle maps back to null through
            // IsDBNull.
            command.Parameters.Add("@outlineColor", SqliteType.Text).Value = (object?)s.OutlineColor ?? DBNull.Value;
            command.Parameters.Add("@shadowDepth", SqliteType.Real).Value = s.ShadowDepth;
            // Enum values are stored by name, so renaming an enum member changes what older rows
            // parse to.
            command.Parameters.Add("@capitalization", SqliteType.Text).Value = s.Capitalization.ToString();
            command.Parameters.Add("@lineHeight", SqliteType.Real).Value = s.LineHeight;
            command.Parameters.Add("@letterSpacing", SqliteType.Real).Value = s.LetterSpacing;
            command.Parameters.Add("@textAlignment", SqliteType.Text).Value = s.Alignment.ToString();
            command.Parameters.Add("@fontSize", SqliteType.Real).Value = s.FontSize;
            command.Parameters.Add("@paddingTop", SqliteType.Real).Value = s.PaddingTop;
            command.Parameters.Add("@paddingRight", SqliteType.Real).Value = s.PaddingRight;
            command.Parameters.Add("@paddingBottom", SqliteType.Real).Value = s.PaddingBottom;
            command.Parameters.Add("@paddingLeft", SqliteType.Real).Value = s.PaddingLeft;
            command.Parameters.Add("@outlineWidth", SqliteType.Real).Value = s.OutlineWidth;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveBackgroundAsync(long widgetId, bool usesBackground, BackgroundFit fit, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateBackgroundSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@usesBackground", SqliteType.Integer).Value = usesBackground ? 1 : 0;
            // The fit name is read back with StoredName.Read, which falls back to Fill for an
            // unknown name.
            command.Parameters.Add("@backgroundFit", SqliteType.Text).Value = fit.ToString();
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveNdiQualityAsync(long widgetId, Miletec.Core.Output.NdiQuality quality, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateNdiQualitySql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            // The quality is normalised before it is stored as a name, and NdiQualities.Parse
            // turns it back on read.
            command.Parameters.Add("@ndiQuality", SqliteType.Text).Value = Miletec.Core.Output.NdiQualities.Normalize(quality).ToString();
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveNdiEnabledAsync(long widgetId, bool enabled, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateNdiEnabledSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@ndiEnabled", SqliteType.Integer).Value = enabled ? 1 : 0;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveCameraAsync(
        long widgetId,
        string videoDevice,
        string audioDevice,
        bool video,
        bool audio,
        BackgroundFit fit,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateCameraSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            // Device names are cleaned on write and cleaned again when ListAsync reads them.
            command.Parameters.Add("@videoDevice", SqliteType.Text).Value = Miletec.Core.Capture.CameraValidation.Clean(videoDevice);
            command.Parameters.Add("@audioDevice", SqliteType.Text).Value = Miletec.Core.Capture.CameraValidation.Clean(audioDevice);
            command.Parameters.Add("@video", SqliteType.Integer).Value = video ? 1 : 0;
            command.Parameters.Add("@audio", SqliteType.Integer).Value = audio ? 1 : 0;
            command.Parameters.Add("@cameraFit", SqliteType.Text).Value = fit.ToString();
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveNdiTransparentAsync(long widgetId, bool transparent, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateNdiTransparentSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@ndiTransparent", SqliteType.Integer).Value = transparent ? 1 : 0;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveNdiMediaAudioAsync(long widgetId, bool carried, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateNdiMediaAudioSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@ndiMediaAudio", SqliteType.Integer).Value = carried ? 1 : 0;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    public async Task<Result> SaveMediaAudioAsync(long widgetId, bool heard, CancellationToken cancellationToken)
    {
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var command = connection.CreateCommand();
            command.CommandText = UpdateMediaAudioSql;
            command.Parameters.Add("@id", SqliteType.Integer).Value = widgetId;
            command.Parameters.Add("@mediaAudio", SqliteType.Integer).Value = heard ? 1 : 0;
            command.Parameters.Add("@timestamp", SqliteType.Text).Value = Now();

            var affected = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return affected == 0 ? Result.Failure(NotFound) : Result.Success();
        }
        catch (SqliteException ex)
        {
            LogMessages.LogCanvasChangeSaveFailed(_logger, ex);
            return Result.Failure(StorageFailed);
        }
    }

    /// <summary>
    /// Unlike the write methods, this has no catch, so a SqliteException reaches the caller. The
    /// JOIN leaves out widgets whose screen row is missing. Rows come in id order, so past the
    /// limit only the lowest 256 ids are returned. Rows with unknown kinds still count toward that
    /// limit because it is applied in SQL.
    /// </summary>
    public async Task<IReadOnlyList<ScreenWidget>> ListAsync(long screenId, CancellationToken cancellationToken)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText =
            """
            SELECT w.id, w.screen_id, w.kind, w.x, w.y, w.width, w.height,
                   w.font_family, w.font_weight, w.is_italic, w.text_color, w.text_opacity,
                   w.background_color, w.background_opacity, w.outline_color, w.shadow_depth,
                   w.capitalization, w.line_height, w.letter_spacing, w.text_alignment,
                   w.uses_background, w.background_fit,
                   w.font_size, w.padding_top, w.padding_right, w.padding_bottom, w.padding_left,
                   w.ndi_quality, w.ndi_enabled, w.ndi_transparent,
                   w.camera_video_device, w.camera_audio_device, w.camera_video, w.camera_audio, w.camera_fit,
                   s.canvas_width, s.canvas_height,
                   w.outline_width, w.ndi_media_audio, w.media_audio
            FROM screen_widgets w
            JOIN screens s ON s.id = w.screen_id
            WHERE w.screen_id = @screenId
              AND w.is_placed = 1
            ORDER BY w.id
            LIMIT @limit;
            """;
        command.Parameters.Add("@screenId", SqliteType.Integer).Value = screenId;
        command.Parameters.Add("@limit", SqliteType.Integer).Value = listLimit;

        // Stays empty when the screen has no placed widgets or does not exist.
        var result = new List<ScreenWidget>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // A kind the build no longer names is skipped.
            if (!StoredName.TryRead<WidgetKind>(reader.GetString(2), out var kind))
            {
                continue;
            }
            // Each component is clamped to plus or minus one million. A stored x of 5,000,000 is
            // read as 1,000,000.
            var bounds = new WidgetRect(
                ReadComponent(reader, 3),
                ReadComponent(reader, 4),
                ReadComponent(reader, 5),
                ReadComponent(reader, 6));
            // Canvas size comes from the joined screen row at ordinals 35 and 36 and is clamped by
            // ScreenValidation. The height is read for every row, but the width only for drawn
            // kinds.
            var canvasHeight = ScreenValidation.ClampCanvasHeight(reader.GetInt64(36));
            // Only kinds the catalog reports as drawn are fitted inside the canvas. Other kinds
            // keep their clamped raw bounds.
            if (WidgetCatalog.IsDrawn(kind))
            {
                bounds = WidgetLayout.Clamp(bounds, ScreenValidation.ClampCanvasWidth(reader.GetInt64(35)), canvasHeight);
            }
            // ReadStyle reads ordinals 7 to 19, 22 to 26 and 37. The ordinals used here fill in
            // the rest.
            var style = ReadStyle(reader);
            // Ordinals follow the SELECT list exactly. outline_width, ndi_media_audio and
            // media_audio sit after the canvas columns at 37 to 39, so a new column must be
            // appended at the end to keep these positions valid.
            result.Add(new ScreenWidget(
                Id: reader.GetInt64(0),
                ScreenId: reader.GetInt64(1),
                Kind: kind,
                Bounds: bounds,
                Style: style,
                UsesBackground: reader.GetInt64(20) != 0,
                BackgroundFit: StoredName.Read<BackgroundFit>(reader.GetString(21), BackgroundFit.Fill),
                NdiQuality: Miletec.Core.Output.NdiQualities.Parse(reader.GetString(27)),
                NdiEnabled: reader.GetInt64(28) != 0,
                NdiTransparent: reader.GetInt64(29) != 0,
                CameraVideoDevice: Miletec.Core.Capture.CameraValidation.Clean(reader.GetString(30)),
                CameraAudioDevice: Miletec.Core.Capture.CameraValidation.Clean(reader.GetString(31)),
                CameraVideo: reader.GetInt64(32) != 0,
                CameraAudio: reader.GetInt64(33) != 0,
                CameraFit: StoredName.Read<BackgroundFit>(reader.GetString(34), BackgroundFit.Fill),
                NdiMediaAudio: reader.GetInt64(38) != 0,
                MediaAudio: reader.GetInt64(39) != 0));
        }
        return result;
    }

    /// <summary>
    /// Maps the style columns by position and normalises the result, so out-of-range stored values
    /// are corrected on read as well as on write. Ordinals 20, 21 and 27 to 36 belong to other
    /// fields and are skipped.
    /// </summary>
    private static WidgetStyle ReadStyle(SqliteDataReader reader)
    {
        // Font weight is clamped to the int range before the cast, so a stored 3,000,000,000
        // becomes int.MaxValue instead of wrapping.
        return new WidgetStyle(
            reader.GetString(7),
            (int)Math.Clamp(reader.GetInt64(8), int.MinValue, int.MaxValue),
            reader.GetInt64(9) != 0,
            reader.GetString(10),
            reader.GetDouble(11),
            reader.GetString(12),
            reader.GetDouble(13),
            reader.IsDBNull(14) ? null : reader.GetString(14),
            reader.GetDouble(15),
            StoredName.Read<TextCapitalization>(reader.GetString(16), TextCapitalization.None),
            reader.GetDouble(17),
            reader.GetDouble(18),
            StoredName.Read<WidgetTextAlignment>(reader.GetString(19), WidgetTextAlignment.Center),
            reader.GetDouble(22),
            reader.GetDouble(23),
            reader.GetDouble(24),
            reader.GetDouble(25),
            reader.GetDouble(26),
            reader.GetDouble(37)).Normalize();
    }

    /// <summary>
    /// Reads one bounds component and clamps it to plus or minus one million before narrowing to
    /// int, so the cast cannot overflow.
    /// </summary>
    private static int ReadComponent(SqliteDataReader reader, int ordinal)
    {
        return (int)Math.Clamp(reader.GetInt64(ordinal), -1_000_000L, 1_000_000L);
    }

    /// <summary>
    /// Formats the clock's UTC time with a format string from the string table and the invariant
    /// culture. The same text form goes into every timestamp column.
    /// </summary>
    private string Now()
    {
        return _clock.UtcNow.ToString(global::Localization.StringTable.GetString134(), CultureInfo.InvariantCulture);
    }
}
