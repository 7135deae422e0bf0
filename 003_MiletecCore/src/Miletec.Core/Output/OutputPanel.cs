/*
 * Immutable panel record whose opacity is 1.0 whenever callers omit it.
 */
namespace Miletec.Core.Output;

public sealed record OutputPanel(string Color, double Opacity = 1.0);
