using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.MediaLibrary;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Media.Library;

/// <summary>One asset of the library, with its poster.</summary>
public sealed partial class MediaAssetItemViewModel : ObservableObject
{
    /// <summary>The poster — the image's thumbnail or the video's first frame.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPoster))]
    private ImageSource? _poster;

    /// <summary>Creates the item over a catalog row and where its file resolves.</summary>
    public MediaAssetItemViewModel(MediaAsset asset, string? storedPath)
    {
        // Every display property reads through the asset, so a null one fails here rather than on
        // first binding.
        Asset = asset ?? throw new ArgumentNullException(nameof(asset));
        // A null path marks the item as missing (IsMissing) while the catalog row stays listed,
        // and nothing here changes it later.
        StoredPath = storedPath;
    }

    /// <summary>The catalog row.</summary>
    public MediaAsset Asset { get; }

    /// <summary>The resolved file path, or <see langword="null"/> when it is missing.</summary>
    public string? StoredPath { get; }

    /// <summary>The row id.</summary>
    public long Id => Asset.Id;

    /// <summary>The file name.</summary>
    public string Name => Asset.Name;

    /// <summary>The category of the asset.</summary>
    public string CategoryName => Asset.CategoryName;

    /// <summary>The kind of media.</summary>
    public MediaKind Kind => Asset.Kind;

    /// <summary>The localized kind label shown in the list.</summary>
    public string KindLabel => Kind switch
    {
        MediaKind.Image => Text.Get("Common_Image"),
        MediaKind.Video => Text.Get("Common_Video"),
        _ => "MP3",
    };

    /// <summary>The segoe glyph that suggests the kind.</summary>
    public string Glyph => Kind switch
    {
        MediaKind.Image => "\uE91B", // Picture
        MediaKind.Video => "\uE714", // Video
        _ => "\uE8D6", // Audio
    };

    /// <summary>The file size in human units.</summary>
    public string SizeLabel => MediaLibraryRules.SizeLabel(Asset.SizeBytes);

    /// <summary>Whether a poster has loaded.</summary>
    public bool HasPoster => Poster is not null;

    /// <summary>Whether the file no longer resolves — the catalog keeps the row either way.</summary>
    public bool IsMissing => StoredPath is null;

    /// <inheritdoc />
    public override string ToString() => Name;
}
