/*
 * Lets the user pick background media files in a multi-select open dialog whose filters come from
 * the image and video extension lists in BackgroundValidation, and returns the chosen paths.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

using Miletec.Core.Backgrounds;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Backgrounds;

/// <summary>The <c>Microsoft.Win32</c> implementation of <see cref="IBackgroundDialogs" />.</summary>
public sealed class BackgroundDialogs : IBackgroundDialogs
{
    public IReadOnlyList<string> RequestMediaFiles()
    {
        // Each extension gets a leading asterisk, and the results are joined with semicolons,
        // which is the pattern syntax the Filter string expects.
        var images = string.Join(';', BackgroundValidation.ImageExtensions.Select(extension => $"*{extension}"));
        var videos = string.Join(';', BackgroundValidation.VideoExtensions.Select(extension => $"*{extension}"));

        var dialog = new OpenFileDialog
        {
            Title = Text.Get("Bg_AddTitle"),
            Multiselect = true,
            CheckFileExists = true,
            DereferenceLinks = true,
            Filter =
                $"{Text.Get("Bg_FilterAll")}|{images};{videos}|{Text.Get("Bg_FilterImages")}|{images}|{Text.Get("Common_Video")}|{videos}",
        };

        // A cancelled or closed dialog returns an empty list rather than null.
        return dialog.ShowDialog() != true ? [] : dialog.FileNames;
    }
}
