/*
 * Immutable record wrapping a single key string, with value-based equality.
 */
namespace Miletec.Core.Output;

public sealed record OutputMeter(string Key);
