using System;

namespace Miletec.Core.Accounts;

/// <summary>
/// A summary of the TLS server certificate as Rig presents it to a human for
/// explicit trust-decision. Exposes only what a reasonable person wants to
/// see: who the cert says it belongs to, who signed it, the validity window,
/// and whether the chain checks out.
/// </summary>
public sealed record TlsCertificate(
    string IssuedTo,
    string IssuedBy,
    DateTimeOffset NotBefore,
    DateTimeOffset NotAfter,
    bool MatchesHost,
    bool IsTrusted);
