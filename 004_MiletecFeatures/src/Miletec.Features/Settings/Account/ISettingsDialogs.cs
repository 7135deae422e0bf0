using Miletec.Core.Settings;

namespace Miletec.Features.Settings.Account;

/// <summary>
/// The platform's file picker for the account's brand art. The file dialog is a presentation
/// concern, so the feature asks a service rather than referencing it — keeping the view models headless.
/// </summary>
public interface ISettingsDialogs
{
    /// <summary>The absolute path of an image chosen for <paramref name="asset"/>, or <c>null</c> if cancelled.</summary>
    string? RequestImage(BrandAsset asset);
}
