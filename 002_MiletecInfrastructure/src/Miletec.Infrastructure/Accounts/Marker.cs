namespace Miletec.Infrastructure.Accounts;

/// <summary>The empty body (<c>{}</c>) of a call whose only argument is the session that sends it.</summary>
internal sealed class Marker;
