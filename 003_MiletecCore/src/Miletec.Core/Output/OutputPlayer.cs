/*
 * Immutable record carrying only a fit string, compared by value.
 */
namespace Miletec.Core.Output;

public sealed record OutputPlayer(string Fit);
