namespace Miletec.Core.Remote;

/// <summary>A song the device may pull down — an entry of the library it is allowed to browse.</summary>
public sealed record RemoteSong(long Id, string Title);
