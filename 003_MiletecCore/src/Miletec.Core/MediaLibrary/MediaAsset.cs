/*
 * Immutable record holding one media item's category, file name, size and time added.
 */
namespace Miletec.Core.MediaLibrary;

public sealed record MediaAsset(
	long Id,
	long CategoryId,
	string CategoryName,
	string Name,
	MediaKind Kind,
	string FileName,
	long SizeBytes,
	DateTimeOffset AddedUtc);
