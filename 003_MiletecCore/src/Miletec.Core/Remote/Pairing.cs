namespace Miletec.Core.Remote;

/// <summary>Whether a client is in, and who in particular.</summary>
public readonly record struct Pairing(PairOutcome Outcome, string? Token);
