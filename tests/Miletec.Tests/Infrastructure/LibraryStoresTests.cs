/*
 * Runs the library's stores against a temporary library: background categories and items with
 * their files in MediaStore, import checks on pictures, the media-library catalogue, the church
 * brand pictures, the Tanglish table and the interface language. Repositories keep rows in SQLite,
 * while MediaStore and ChurchProfileStore keep files on disk, so the background and brand tests
 * delete through both and then check that the file is gone. Several tests build a second store
 * over the same settings to show that a value survives a restart. The Tanglish and language tests
 * check that returning to the default leaves no setting row.
 */
using Miletec.Core.Backgrounds;
using Miletec.Core.Language;
using Miletec.Core.Localization;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Settings;
using Miletec.Infrastructure.Storage;
using Miletec.Infrastructure.Storage.Media;
using Miletec.Infrastructure.Storage.Sqlite;

namespace Miletec.Tests.Infrastructure;

public sealed class LibraryStoresTests
{
    [Fact]
    public async Task A_background_is_imported_listed_and_deleted_with_its_file()
    {
        using var library = new TempLibrary();
        var backgrounds = new SqliteBackgroundRepository(library.Database, library.Clock, TempLibrary.Log<SqliteBackgroundRepository>());
        // The delegate supplies the free space. long.MaxValue never runs out, while the store
        // below given 0 fails with DiskFull.
        var media = new MediaStore(library.Paths, TempLibrary.Log<MediaStore>(), _ => long.MaxValue);

        var category = await backgrounds.CreateCategoryAsync("Easter", CancellationToken.None);
        // Category names clash regardless of case: "easter" is refused after "Easter".
        Assert.Equal(BackgroundValidation.NameTaken.Code, (await backgrounds.CreateCategoryAsync("easter", CancellationToken.None)).Error.Code);
        var stored = await media.ImportAsync(library.Source("Sunrise.png", TempLibrary.Png(1920, 1080)), null, CancellationToken.None);
        // On failure the error code becomes the assertion message.
        Assert.True(stored.IsSuccess, stored.IsFailure ? stored.Error.Code : null);
        // The item records the file MediaStore stored, named from the file without its extension:
        // Sunrise.png becomes Sunrise.
        var item = await backgrounds.AddItemAsync(category.Value, stored.Value.SuggestedName, stored.Value.Kind,
            stored.Value.FileName, stored.Value.SizeBytes, CancellationToken.None);

        var listed = Assert.Single(await backgrounds.ListItemsAsync(category.Value, CancellationToken.None));
        Assert.Equal(("Sunrise", BackgroundKind.Image), (listed.Name, listed.Kind));
        Assert.Equal(1, Assert.Single(await backgrounds.ListCategoriesAsync(CancellationToken.None)).ItemCount);
        var path = media.ResolvePath(listed.FileName);
        Assert.True(File.Exists(path));

        // DeleteItemAsync removes the row and returns the stored file name, which is then deleted
        // through MediaStore.
        var deleted = await backgrounds.DeleteItemAsync(item.Value, CancellationToken.None);
        await media.DeleteAsync(deleted.Value, CancellationToken.None);
        Assert.False(File.Exists(path));
        Assert.Null(await backgrounds.FindItemAsync(item.Value, CancellationToken.None));
    }

    [Fact]
    public async Task A_picture_whose_header_is_not_its_extension_is_refused_and_nothing_is_kept()
    {
        using var library = new TempLibrary();
        var media = new MediaStore(library.Paths, TempLibrary.Log<MediaStore>(), _ => long.MaxValue);

        // GIF bytes behind a .png name: the header disagrees with the extension.
        var notPng = await media.ImportAsync(library.Source("photo.png", "GIF89a not a png at all"u8.ToArray()), null, CancellationToken.None);
        // A PNG header declaring 0 × 0 is also ContentMismatch.
        var noSize = await media.ImportAsync(library.Source("torn.png", TempLibrary.Png(0, 0)), null, CancellationToken.None);
        // 16,000 × 16,000 is 256 million pixels, refused as ImageTooManyPixels.
        var bomb = await media.ImportAsync(library.Source("bomb.png", TempLibrary.Png(16_000, 16_000)), null, CancellationToken.None);
        // With 0 bytes free, even a valid 10 × 10 picture fails with DiskFull.
        var diskFull = await new MediaStore(library.Paths, TempLibrary.Log<MediaStore>(), _ => 0)
            .ImportAsync(library.Source("fine.png", TempLibrary.Png(10, 10)), null, CancellationToken.None);

        Assert.Equal(
            [BackgroundValidation.ContentMismatch.Code, BackgroundValidation.ContentMismatch.Code, BackgroundValidation.ImageTooManyPixels.Code, BackgroundValidation.DiskFull.Code],
            new[] { notPng, noSize, bomb, diskFull }.Select(result => result.Error.Code));
        // None of the four refusals leaves anything in the media folder.
        Assert.Empty(Directory.EnumerateFileSystemEntries(library.Paths.MediaDirectory));
    }

    [Fact]
    public async Task A_media_category_holds_an_asset_until_it_is_deleted()
    {
        using var library = new TempLibrary();
        IMediaLibrary media = new SqliteMediaLibrary(library.Database, library.Clock, TempLibrary.Log<SqliteMediaLibrary>());

        var category = await media.CreateCategoryAsync("Announcements", CancellationToken.None);
        var asset = await media.AddAssetAsync(category.Value, new StoredLibraryFile("a1.png", MediaKind.Image, 2048, "Harvest supper"));
        Assert.True(asset.IsSuccess);

        // The search ignores case: "harvest" finds "Harvest supper".
        Assert.Equal("Harvest supper", Assert.Single((await media.SearchAsync("harvest", CancellationToken.None)).Value).Name);
        Assert.Equal(1, Assert.Single((await media.ListCategoriesAsync(CancellationToken.None)).Value).ItemCount);
        // Deleting a category returns its assets' file names, so the caller can remove the files.
        Assert.Equal(["a1.png"], (await media.DeleteCategoryAsync(category.Value, CancellationToken.None)).Value);
        Assert.Empty((await media.ListCategoriesAsync(CancellationToken.None)).Value);
    }

    [Fact]
    public async Task A_brand_picture_is_imported_read_back_on_the_next_start_and_cleared()
    {
        using var library = new TempLibrary();
        var store = new ChurchProfileStore(library.Settings, library.Paths, TempLibrary.Log<ChurchProfileStore>());
        await store.LoadAsync(CancellationToken.None);

        Assert.True((await store.ImportAsync(BrandAsset.Logo, library.Source("logo.png", TempLibrary.Png(400, 200)), CancellationToken.None)).IsSuccess);
        // The failed second import leaves the first logo in place, which is why the restart below
        // finds 400 × 200.
        Assert.Equal(ChurchValidation.ImageContentMismatch.Code,
            (await store.ImportAsync(BrandAsset.Logo, library.Source("fake.png", "not a picture"u8.ToArray()), CancellationToken.None)).Error.Code);

        // A new store over the same settings and paths plays the next start.
        var restarted = new ChurchProfileStore(library.Settings, library.Paths, TempLibrary.Log<ChurchProfileStore>());
        await restarted.LoadAsync(CancellationToken.None);
        var path = restarted.ResolvePath(BrandAsset.Logo);
        Assert.StartsWith(library.Paths.BrandDirectory, path);
        Assert.Equal((400, 200), restarted.SizeOf(BrandAsset.Logo));
        // No thumbnail was imported, so it has no path.
        Assert.Null(restarted.ResolvePath(BrandAsset.Thumbnail));

        Assert.True((await restarted.ClearAsync(BrandAsset.Logo, CancellationToken.None)).IsSuccess);
        Assert.Null(restarted.ResolvePath(BrandAsset.Logo));
        // Clearing deletes the file on disk as well as the setting, so a fresh load has no logo
        // file.
        Assert.False(File.Exists(path));
        Assert.Null((await new ChurchProfileStore(library.Settings, library.Paths, TempLibrary.Log<ChurchProfileStore>())
            .LoadAsync(CancellationToken.None)).FileFor(BrandAsset.Logo));
    }

    [Fact]
    public async Task The_tanglish_table_is_saved_and_reset_to_no_stored_value()
    {
        using var library = new TempLibrary();
        var store = new TanglishTableStore(library.Settings, TempLibrary.Log<TanglishTableStore>());
        var changed = 0;
        store.Changed += (_, _) => changed++;
        var edited = TanglishTable.Create([("zh", "ழ"), ("a", "அ")]).Value;

        var saved = await store.SaveAsync(edited, CancellationToken.None);
        Assert.True(saved.IsSuccess, saved.IsFailure ? saved.Error.Code : null);
        // A second store reads the saved table back from the settings, compared through its
        // written form.
        Assert.Equal(edited.Write(), (await new TanglishTableStore(library.Settings, TempLibrary.Log<TanglishTableStore>())
            .GetAsync(CancellationToken.None)).Write());

        // Reset removes the stored value: Get falls back to Default, and the settings list is
        // empty.
        Assert.True((await store.ResetAsync(CancellationToken.None)).IsSuccess);
        Assert.Equal(TanglishTable.Default.Write(), (await store.GetAsync(CancellationToken.None)).Write());
        Assert.Empty(await library.Settings.ListAsync(CancellationToken.None));
        // Save and Reset raise Changed once each; reading raises none.
        Assert.Equal(2, changed);
    }

    [Fact]
    public async Task The_ui_language_is_saved_and_shown_on_the_next_start()
    {
        using var library = new TempLibrary();
        var store = new UiLanguageStore(library.Settings, TempLibrary.Log<UiLanguageStore>());
        var french = UiLanguage.Find("fr")!;

        Assert.True((await store.SaveAsync(french, CancellationToken.None)).IsSuccess);
        // Saving French sets Chosen but leaves Current at English until the next start.
        Assert.Equal((UiLanguage.English, french), (store.Current, store.Chosen));

        var restarted = new UiLanguageStore(library.Settings, TempLibrary.Log<UiLanguageStore>());
        // A new store's LoadAsync returns the saved French.
        Assert.Equal(french, await restarted.LoadAsync(CancellationToken.None));
        Assert.True((await restarted.SaveAsync(UiLanguage.English, CancellationToken.None)).IsSuccess);
        // Saving English leaves no setting row behind.
        Assert.Empty(await library.Settings.ListAsync(CancellationToken.None));
    }
}
