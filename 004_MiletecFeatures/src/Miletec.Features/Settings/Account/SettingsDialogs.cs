/*
 * Opens the standard Windows open-file dialog for one brand picture and returns the chosen path,
 * or null when the user cancels.
 */
using Microsoft.Win32;
using Miletec.Core.Settings;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings.Account;

/// <summary>The system's own dialog for choosing an image file.</summary>
public sealed class SettingsDialogs : ISettingsDialogs
{
    public string? RequestImage(BrandAsset asset)
    {
        // For example, extensions ".png" and ".jpg" become "*.png;*.jpg", which is the pattern
        // half of the filter.
        var examples = string.Join(';', ChurchValidation.ImageExtensions.Select(static extension => "*" + extension));
        // The recommended size is only shown in the dialog's title; the chosen file is not checked
        // against it here.
        var (width, height) = BrandAssets.RecommendedSize(asset);

        var dialog = new OpenFileDialog
        {
            Title = Text.Format("Brand_DialogTitle", BrandNames.Name(asset), width, height),
            Multiselect = false,
            CheckFileExists = true,
            DereferenceLinks = true,
            Filter = $"{Text.Get("Brand_DialogFilter")}|{examples}",
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
