using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Settings;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings.Account;

/// <summary>One picture on the Account screen — the logo, or the thumbnail.</summary>
public sealed partial class BrandAssetViewModel : ObservableObject
{
    /// <summary>
    /// The preview's width. Large enough to judge a logo's proportions without
    /// loading the stored copy's full size.
    /// </summary>
    private const int PreviewWidth = 480;

    public BrandAssetViewModel(BrandAsset asset)
    {
        Asset = asset;
        var (width, height) = BrandAssets.RecommendedSize(asset);
        RecommendedLabel = Text.Format("Brand_Recommended", width, height);
    }

    public BrandAsset Asset { get; }

    public string Title => BrandNames.Name(Asset);

    public string Purpose => BrandNames.Purpose(Asset);

    public string RecommendedLabel { get; }

    public string AutomationId => $"brand-{Asset}".ToLowerInvariant();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPicture))]
    private BitmapSource? _preview;

    [ObservableProperty] private string _stateLabel = Text.Get("Brand_NothingChosen");
    [ObservableProperty] private bool _isBusy;

    public bool HasPicture => Preview is not null;

    /// <summary>
    /// The page asks again after a remove finishes or a replace lands; a decode
    /// may finish out of order, so only the last is shown.
    /// </summary>
    private int _shown;

    public async Task ShowAsync(string? path, (int Width, int Height)? size)
    {
        // Counted before the null check, so clearing the picture also voids a decode still running
        // for an earlier path.
        var asked = ++_shown;

        if (path is null)
        {
            Preview = null;
            StateLabel = Text.Get("Brand_NothingChosen");
            return;
        }

        // The continuation stays on the caller's context, so Preview and StateLabel are set where
        // they were read.
        var preview = await DecodeAsync(path).ConfigureAwait(true);
        // A newer call started while this decode ran; dropping the result keeps an older picture
        // from overwriting it.
        if (asked != _shown)
        {
            return;
        }

        Preview = preview;
        if (Preview is null)
        {
            StateLabel = Text.Get("Brand_Unreadable");
            return;
        }

        var (width, height) = BrandAssets.RecommendedSize(Asset);
        // No size gives the plain label. A size equal to the recommended one names it once.
        // Otherwise both are shown, e.g. stored 1000×500 against recommended 800×400.
        StateLabel = size is not { } stored
            ? Text.Get("Brand_Stored")
            : stored.Width == width && stored.Height == height
                ? Text.Format("Brand_StoredSize", stored.Width, stored.Height)
                : Text.Format("Brand_StoredFitted", stored.Width, stored.Height, width, height);
    }

    private static Task<BitmapSource?> DecodeAsync(string path)
        => Shared.Media.PictureDecoder.DecodeAsync(
            path,
            PreviewWidth,
            PreviewWidth,
            ChurchValidation.MaxImageSide,
            ChurchValidation.MaxImagePixels,
            BitmapCreateOptions.IgnoreColorProfile);
}

/// <summary>The two pictures' names on the screen — one place they are decided.</summary>
internal static class BrandNames
{
    public static string Name(BrandAsset asset)
        => Text.Get(asset == BrandAsset.Logo ? "Brand_Logo" : "Brand_Thumbnail");

    public static string Purpose(BrandAsset asset)
        => Text.Get(asset == BrandAsset.Logo ? "Brand_LogoPurpose" : "Brand_ThumbnailPurpose");
}
