/*
 * Immutable record giving integer position and size plus optional content records; callers may
 * omit Camera, Player and Meter, which then default to null, but must pass Media, Panel and Text
 * explicitly, even if null.
 */
namespace Miletec.Core.Output;

public sealed record OutputWidget(
    int X,
    int Y,
    int Width,
    int Height,
    OutputMedia? Media,
    OutputPanel? Panel,
    OutputText? Text,
    OutputCamera? Camera = null,
    OutputPlayer? Player = null,
    OutputMeter? Meter = null);
