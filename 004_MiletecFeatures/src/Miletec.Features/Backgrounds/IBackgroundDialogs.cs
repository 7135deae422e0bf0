namespace Miletec.Features.Backgrounds;

/// <summary>
/// Raises the platform's file picker for importing the video and/or image files a background points to.
/// The file dialog lives in the presentation layer, so the feature asks a service for it,
/// keeping the composition model headless.
/// </summary>
public interface IBackgroundDialogs
{
    /// <summary>
    /// Shows the picker and returns the chosen absolute paths of the video and/or image files; empty
    /// when cancelled.
    /// </summary>
    IReadOnlyList<string> RequestMediaFiles();
}
