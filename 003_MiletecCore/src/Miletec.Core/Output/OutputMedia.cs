/*
 * Immutable record holding a path, a video flag and a fit string, compared by value.
 */
namespace Miletec.Core.Output;

public sealed record OutputMedia(string Path, bool Video, string Fit);
