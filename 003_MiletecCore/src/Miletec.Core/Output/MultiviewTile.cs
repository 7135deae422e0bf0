namespace Miletec.Core.Output;

/// <summary>
/// One tile of the multiviewer — what a screen's NDI feed shows.
/// </summary>
/// <param name="Name">Beneath the tile.</param>
public sealed record MultiviewTile(string Name, OutputScene Scene);
