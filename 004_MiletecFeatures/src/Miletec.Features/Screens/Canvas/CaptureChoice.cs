/*
 * Pairs a capture source id with a display name, and formats as that name wherever the record is
 * converted to a string.
 */
using Miletec.Core.Capture;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Canvas;

public sealed record CaptureChoice(string Id, string Name)
{
    /// <summary>
    /// Any kind other than Video gets the no-sound label, and the id is always empty.
    /// </summary>
    public static CaptureChoice None(CaptureKind kind) =>
        new(
            string.Empty,
            kind == CaptureKind.Video ? Text.Get("Camera_None") : Text.Get("Camera_NoSound")
        );

    public static CaptureChoice Missing(string id) => new(id, Text.Get("Camera_Missing"));

    public override string ToString() => Name;
}
