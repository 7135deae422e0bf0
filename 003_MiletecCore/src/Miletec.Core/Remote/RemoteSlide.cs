namespace Miletec.Core.Remote;

/// <summary>One slide of the song the device is on, as the device is told about it.</summary>
/// <remarks>
///     A primitive and not the domain's own rendering: the web page sends
///     this shape back, so it must serialise without the live-set records.
/// </remarks>
public sealed record RemoteSlide(int Number, string Text);
