namespace Miletec.Core.Backgrounds;

/// <summary>Where an imported file was put, as the import dialog needs to know it.</summary>
/// <param name="FileName">The name inside the image folder.</param>
/// <param name="Kind">Image or video.</param>
/// <param name="SizeBytes">What was written.</param>
/// <param name="SuggestedName">The name for the dialog to suggest.</param>
public sealed record StoredMedia(string FileName, BackgroundKind Kind, long SizeBytes, string SuggestedName);
