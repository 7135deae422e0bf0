/*
 * Builds a multi-select native file picker whose filters come from the media library's image,
 * video and audio extension sets, and returns the chosen paths, or an empty list if the picker is
 * not confirmed.
 */
using Microsoft.Win32;
using Miletec.Core.MediaLibrary;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Media;

/// <summary>The native file picker for media.</summary>
public sealed class MediaDialogs : IMediaDialogs
{
    /// <inheritdoc />
    public IReadOnlyList<string> RequestMediaFiles()
    {
        // Each set becomes one sorted, semicolon-joined pattern string, such as ".png" becoming
        // "*.png", and the first filter combines all three.
        var images = Patterns(MediaLibraryRules.ImageExtensions);
        var videos = Patterns(MediaLibraryRules.VideoExtensions);
        var audio = Patterns(MediaLibraryRules.AudioExtensions);
        var dialog = new OpenFileDialog
        {
            Title = Text.Get("Common_AddMedia"),
            Multiselect = true,
            CheckFileExists = true,
            DereferenceLinks = true,
            Filter = $"{Text.Get("Media_FilterAll")}|{images};{videos};{audio}" +
                $"|{Text.Get("Media_FilterPictures")}|{images}|{Text.Get("Common_Video")}|{videos}|MP3|{audio}",
        };
        // ShowDialog returns a nullable bool, so cancelling or closing yields an empty list.
        return dialog.ShowDialog() == true ? dialog.FileNames : [];
    }

    /// <summary>Every extension as a <c>*.ext</c> pattern for the picker.</summary>
    private static string Patterns(IEnumerable<string> extensions) =>
        string.Join(';', extensions.Order(StringComparer.Ordinal)
            .Select(static extension => "*" + extension));
}
