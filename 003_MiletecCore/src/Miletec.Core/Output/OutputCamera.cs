/*
 * Immutable record pairing a device string with a fit string, compared by value.
 */
namespace Miletec.Core.Output;

public sealed record OutputCamera(string Device, string Fit);
