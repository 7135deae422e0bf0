using System;

using CommunityToolkit.Mvvm.ComponentModel;

using Miletec.Core.Backgrounds;
using Miletec.Features.Shared.Localization;

using System.Windows.Media;
namespace Miletec.Features.Backgrounds;

/// <summary>One library item as a card: a thumbnail when it loaded, a placeholder when it did not.</summary>
/// <remarks>
///     A missing file keeps its row rather than being silently dropped, so the operator can see that
///     a background vanished rather than wonder whether it was ever imported.
/// </remarks>
public sealed partial class BackgroundItemViewModel(BackgroundItem item, string? path) : ObservableObject
{
    /// <summary>
    /// Rejecting a null item here lets every forwarding property dereference Item without checks.
    /// </summary>
    public BackgroundItem Item { get; } = item ?? throw new ArgumentNullException(nameof(item));

    /// <summary>
    /// A null path marks the file as missing, and since Path is set once, IsMissing never changes
    /// for this card.
    /// </summary>
    public string? Path { get; } = path;

    public long Id => this.Item.Id;

    public string Name => this.Item.Name;

    public string SizeLabel => this.Item.SizeLabel;

    public bool IsVideo => this.Item.IsVideo;

    public string KindLabel => this.IsVideo ? Text.Get("Common_Video") : Text.Get("Common_Image");

    public string Glyph => this.IsVideo ? "\uE714" : "\uE91B";

    /// <summary>Whether a decoded thumbnail is available for this item.</summary>
    public bool HasPicture => this.Thumbnail is not null;

    /// <summary>Whether this card shows the fallback glyph instead of a picture.</summary>
    public bool ShowsPlaceholder => this.Thumbnail is null && !this.IsMissing;

    public string FileName => this.Item.FileName;

    public bool IsMissing => this.Path is null;

    [ObservableProperty]
    private bool _isCurrent;

    /// <summary>
    /// HasPicture and ShowsPlaceholder are computed from this field, so bindings to them refresh
    /// only because of these notifications.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPicture), nameof(ShowsPlaceholder))]
    private ImageSource? _thumbnail;

    public override string ToString() => this.Name;
}
