using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Screens;
using Miletec.Infrastructure.Storage.Media;
using Miletec.Infrastructure.Storage.Sqlite;
using Miletec.Infrastructure;

namespace Miletec.Tests.Infrastructure;

public sealed class ScreensAndMediaFilesTests
{
    private static SqliteScreenRepository Screens(TempLibrary library) =>
        new(library.Database, library.Clock, TempLibrary.Log<SqliteScreenRepository>());

    [Fact]
    public async Task The_starter_screens_are_created_on_the_first_start_only()
    {
        using var library = new TempLibrary();
        var screens = Screens(library);
        var starters = StarterScreens.Build(StarterScreens.EnglishName);

        Assert.Equal(3, (await screens.CreateStartersAsync(starters, CancellationToken.None)).Value);
        Assert.Equal(0, (await screens.CreateStartersAsync(starters, CancellationToken.None)).Value);

        var all = await screens.ListAsync(CancellationToken.None);
        Assert.Equal(["Multiview", "Audience", "Stage", "Live stream"], all.Select(screen => screen.Name));
        var liveStream = all.Single(screen => screen.Icon == ScreenIcon.LiveStream);
        var widgets = new SqliteScreenWidgetRepository(library.Database, library.Clock, TempLibrary.Log<SqliteScreenWidgetRepository>());
        var ndi = (await widgets.ListAsync(liveStream.Id, CancellationToken.None)).Single(widget => widget.Kind == WidgetKind.NdiOutput);
        Assert.True(ndi.NdiEnabled);
        var audience = await widgets.ListAsync(all.Single(screen => screen.Icon == ScreenIcon.Audience).Id, CancellationToken.None);
        var slide = audience.Single(widget => widget.Kind == WidgetKind.CurrentSlide);
        Assert.Equal((true, 150d, 110d), (slide.UsesBackground, slide.Style.PaddingLeft, slide.Style.PaddingTop));
        Assert.Equal(BackgroundFit.Fit, audience.Single(widget => widget.Kind == WidgetKind.Media).BackgroundFit);
    }

    [Fact]
    public async Task A_live_video_plays_in_the_media_widget_in_place_of_the_background()
    {
        using var library = new TempLibrary();
        var screens = Screens(library);
        await screens.CreateStartersAsync(StarterScreens.Build(StarterScreens.EnglishName), CancellationToken.None);
        var audience = (await screens.ListAsync(CancellationToken.None)).Single(screen => screen.Icon == ScreenIcon.Audience);
        var widgets = await new SqliteScreenWidgetRepository(library.Database, library.Clock, TempLibrary.Log<SqliteScreenWidgetRepository>())
            .ListAsync(audience.Id, CancellationToken.None);

        var video = new LiveMedia(1, "Welcome", MediaKind.Video, "welcome.mp4", "/media/welcome.mp4");
        var scene = SceneBuilder.Build(audience, widgets, new LiveContent(null, string.Empty, null, null, Media: video), "/backgrounds/waves.png", BackgroundKind.Image);

        Assert.Single(scene.Widgets, widget => widget.Player is not null);
        Assert.DoesNotContain(scene.Widgets, widget => widget.Media is not null);
    }

    [Fact]
    public async Task A_screen_is_created_given_a_display_a_margin_and_a_background_and_deleted()
    {
        using var library = new TempLibrary();
        var screens = Screens(library);
        var backgrounds = new SqliteBackgroundRepository(library.Database, library.Clock, TempLibrary.Log<SqliteBackgroundRepository>());
        var category = await backgrounds.CreateCategoryAsync("Worship", CancellationToken.None);
        var item = await backgrounds.AddItemAsync(category.Value, "Waves", BackgroundKind.Video, "w.mp4", 4096, CancellationToken.None);

        var hall = (await screens.CreateAsync("Hall", CancellationToken.None)).Value;
        var foyer = (await screens.CreateAsync("Foyer", CancellationToken.None)).Value;
        Assert.Equal(ScreenValidation.NameTaken.Code, (await screens.CreateAsync("hall", CancellationToken.None)).Error.Code);
        Assert.True((await screens.AssignDisplayAsync(hall, @"\\.\DISPLAY2", CancellationToken.None)).IsSuccess);
        Assert.Equal(ScreenValidation.DisplayTaken.Code, (await screens.AssignDisplayAsync(foyer, @"\\.\DISPLAY2", CancellationToken.None)).Error.Code);
        Assert.True((await screens.SetSafeMarginAsync(hall, 7.5, CancellationToken.None)).IsSuccess);
        Assert.True((await screens.SetBackgroundAsync(hall, item.Value, CancellationToken.None)).IsSuccess);

        var found = await screens.FindAsync(hall, CancellationToken.None);
        Assert.Equal((@"\\.\DISPLAY2", 7.5, (long?)item.Value, 1920), (found!.DisplayId, found.SafeMargin, found.BackgroundItemId, found.CanvasWidth));
        Assert.Equal(BackgroundValidation.ItemMissing.Code, (await screens.SetBackgroundAsync(hall, 999, CancellationToken.None)).Error.Code);
        await backgrounds.DeleteItemAsync(item.Value, CancellationToken.None);
        Assert.Null((await screens.FindAsync(hall, CancellationToken.None))!.BackgroundItemId);

        var multiview = (await screens.ListAsync(CancellationToken.None)).Single(screen => screen.IsMultiview);
        Assert.Equal(ScreenValidation.MultiviewFixed.Code, (await screens.DeleteAsync(multiview.Id, CancellationToken.None)).Error.Code);
        Assert.True((await screens.DeleteAsync(hall, CancellationToken.None)).IsSuccess);
        Assert.True((await screens.AssignDisplayAsync(foyer, @"\\.\DISPLAY2", CancellationToken.None)).IsSuccess);
        Assert.True((await screens.DeleteAsync(hall, CancellationToken.None)).IsFailure);

        await screens.CreateAsync("Stage", CancellationToken.None);
        await screens.CreateAsync("Lobby", CancellationToken.None);
        await screens.CreateAsync("Overflow", CancellationToken.None);
        Assert.Equal(ScreenValidation.LimitReached.Code, (await screens.CreateAsync("Kids", CancellationToken.None)).Error.Code);
    }

    [Fact]
    public async Task A_widget_is_placed_removed_and_restored_with_its_settings()
    {
        using var library = new TempLibrary();
        var screenId = (await Screens(library).CreateAsync("Hall", CancellationToken.None)).Value;
        var widgets = new SqliteScreenWidgetRepository(library.Database, library.Clock, TempLibrary.Log<SqliteScreenWidgetRepository>());

        var placed = await widgets.AddAsync(screenId, WidgetKind.CurrentTime, new WidgetRect(10, 10, 300, 100), CancellationToken.None);
        Assert.True((await widgets.AddAsync(screenId, WidgetKind.CurrentTime, new WidgetRect(0, 0, 1, 1), CancellationToken.None)).IsFailure);
        Assert.True((await widgets.SaveBoundsAsync(placed.Value, new WidgetRect(20, 30, 400, 120), CancellationToken.None)).IsSuccess);

        Assert.True((await widgets.RemoveAsync(screenId, WidgetKind.CurrentTime, CancellationToken.None)).IsSuccess);
        Assert.DoesNotContain(await widgets.ListAsync(screenId, CancellationToken.None), widget => widget.Kind == WidgetKind.CurrentTime);

        Assert.Equal(placed.Value, (await widgets.AddAsync(screenId, WidgetKind.CurrentTime, new WidgetRect(0, 0, 1, 1), CancellationToken.None)).Value);
        var restored = Assert.Single(await widgets.ListAsync(screenId, CancellationToken.None), widget => widget.Kind == WidgetKind.CurrentTime);
        Assert.Equal(new WidgetRect(20, 30, 400, 120), restored.Bounds);

        var multiview = (await Screens(library).ListAsync(CancellationToken.None)).Single(screen => screen.IsMultiview);
        Assert.True((await widgets.AddAsync(multiview.Id, WidgetKind.CurrentTime, new WidgetRect(0, 0, 100, 100), CancellationToken.None)).IsFailure);
    }

    [Fact]
    public async Task A_picture_and_a_sound_are_imported_listed_and_a_file_deleted()
    {
        using var library = new TempLibrary();
        var files = new MediaLibraryFiles(library.Paths, TempLibrary.Log<MediaLibraryFiles>(), MediaQuota.Shipped, _ => long.MaxValue);
        IMediaLibrary media = new SqliteMediaLibrary(library.Database, library.Clock, TempLibrary.Log<SqliteMediaLibrary>());
        var category = (await media.CreateCategoryAsync("Sunday", CancellationToken.None)).Value;

        var picture = await files.ImportAsync(library.Source("Welcome.png", TempLibrary.Png(1280, 720)), null, CancellationToken.None);
        var sound = await files.ImportAsync(library.Source("Prelude.mp3", TempLibrary.Mp3()), null, CancellationToken.None);
        Assert.Equal((MediaKind.Image, MediaKind.Audio), (picture.Value.Kind, sound.Value.Kind));
        await media.AddAssetAsync(category, picture.Value);
        await media.AddAssetAsync(category, sound.Value);

        var assets = (await media.ListAssetsAsync(category, CancellationToken.None)).Value;
        Assert.Equal([MediaKind.Image, MediaKind.Audio], assets.Select(asset => asset.Kind).Order());
        var path = files.ResolvePath(picture.Value.FileName);
        Assert.Equal(TempLibrary.Png(1280, 720), File.ReadAllBytes(path!));
        Assert.NotNull(await files.SavePosterAsync(picture.Value.FileName, [1, 2, 3], CancellationToken.None));

        await files.DeleteAsync((await media.DeleteAssetAsync(assets.Single(asset => asset.Kind == MediaKind.Image).Id)).Value);
        Assert.Equal([sound.Value.FileName], Directory.GetFiles(library.Paths.MediaLibraryDirectory).Select(Path.GetFileName));
    }

    [Fact]
    public async Task A_file_that_is_not_what_its_extension_says_or_over_its_quota_is_refused()
    {
        using var library = new TempLibrary();
        var files = new MediaLibraryFiles(library.Paths, TempLibrary.Log<MediaLibraryFiles>(), new MediaQuota(64, 64, 16), _ => long.MaxValue);

        var textAsSong = await files.ImportAsync(library.Source("hymn.mp3", "not a song"u8.ToArray()), null, CancellationToken.None);
        var songAsPicture = await files.ImportAsync(library.Source("cover.png", TempLibrary.Mp3()), null, CancellationToken.None);
        var tooLarge = await files.ImportAsync(library.Source("long.mp3", [.. TempLibrary.Mp3(), 0]), null, CancellationToken.None);
        var unknown = await files.ImportAsync(library.Source("notes.txt", "hello"u8.ToArray()), null, CancellationToken.None);

        Assert.Equal(
            [MediaLibraryRules.ContentMismatch.Code, MediaLibraryRules.ContentMismatch.Code, MediaLibraryRules.AudioTooLarge.Code, MediaLibraryRules.UnsupportedFormat.Code],
            new[] { textAsSong, songAsPicture, tooLarge, unknown }.Select(result => result.Error.Code));
        Assert.Empty(Directory.EnumerateFileSystemEntries(library.Paths.MediaLibraryDirectory));
    }
}
