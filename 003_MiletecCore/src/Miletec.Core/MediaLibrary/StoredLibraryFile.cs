namespace Miletec.Core.MediaLibrary;

/// <summary>
/// One file the library holds on disk, and the label it wears.
/// </summary>
/// <param name="FileName">The file name alone, never a path.</param>
/// <param name="Label">The name the operator sees, which is not the file name.</param>
public sealed record StoredLibraryFile(string FileName, MediaKind Kind, long SizeBytes, string Label);
