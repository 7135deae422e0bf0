namespace Miletec.Core.Remote;

/// <summary>
/// One paired session: the opaque token the phone presents, when it paired,
/// and when the session ends. An immutable value, like
/// <see cref="RemoteStatus"/>.
/// </summary>
public sealed record RemoteSession(
    string Token,
    DateTimeOffset PairedAt,
    DateTimeOffset ExpiresAt);
