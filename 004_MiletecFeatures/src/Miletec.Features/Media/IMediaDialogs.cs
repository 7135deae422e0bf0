namespace Miletec.Features.Media;

/// <summary>
/// Raises the platform's media picker for adding one or more video and/or image files to the media library.
/// The presentation layer provides the OS file picker behind this abstraction so the feature
/// stays UI-agnostic.
/// </summary>
public interface IMediaDialogs
{
    /// <summary>
    /// Shows the picker and returns the chosen absolute paths of the video and/or image files; empty
    /// when cancelled.
    /// </summary>
    IReadOnlyList<string> RequestMediaFiles();
}
