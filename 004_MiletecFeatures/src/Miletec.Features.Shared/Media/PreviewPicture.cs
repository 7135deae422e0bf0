using System.Windows;
using System.Windows.Controls;
using Miletec.Core.Settings;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// SHOWS A GALLERY PICTURE — an attached path on an image, decoded small
/// through a shared cache, or refused and left empty.
/// </summary>
public static class PreviewPicture
{
    public static readonly DependencyProperty PathProperty =
        DependencyProperty.RegisterAttached(
            "Path", typeof(string), typeof(PreviewPicture),
            new PropertyMetadata(null, OnPathChanged));

    /// <summary>A gallery tile — thumbnail-sized, never the whole picture.</summary>
    public const int DecodeBox = 960;

    /// <summary>How many decoded pictures the shared cache keeps.</summary>
    public const int Kept = 24;

    public static string? GetPath(Image image)
    {
        ArgumentNullException.ThrowIfNull(image);
        return (string?)image.GetValue(PathProperty);
    }

    public static void SetPath(Image image, string? path)
    {
        ArgumentNullException.ThrowIfNull(image);
        image.SetValue(PathProperty, path);
    }

    // The one the gallery's tiles share.
    internal static PictureCache Shared { get; } = new(
        path => PictureDecoder.Decode(
            path, DecodeBox, DecodeBox,
            16384, 64_000_000L),
        Kept);

    private static void OnPathChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is not Image image)
            return;

        var path = e.NewValue as string;

        var pending = Shared.Get(path);
        if (pending.IsCompleted)
        {
            image.Source = pending.IsCompletedSuccessfully ? pending.Result : null;
            return;
        }

        image.Source = null;

        // Marshalled back onto the image's own dispatcher, and only applied
        // when the image still asks for the same path.
        pending.ContinueWith(
            done => image.Dispatcher.BeginInvoke(() =>
            {
                if (done.IsCompletedSuccessfully && string.Equals(GetPath(image), path, StringComparison.Ordinal))
                    image.Source = done.Result;
            }),
            CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
    }
}
