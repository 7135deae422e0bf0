namespace Miletec.Core.Output;

/// <summary>One configured output screen.</summary>
/// <param name="Name">The screen's own name.</param>
/// <param name="IsSending">Its NDI feed is on.</param>
/// <param name="IsConnected">A sender is up and streaming NDI.</param>
/// <param name="IsCurrent">Whether it is the current selection.</param>
/// <param name="Health">The connection's state.</param>
public sealed record OutputScreen(long Id, string Name, bool IsSending, bool IsConnected, bool IsCurrent = true, DisplayHealth Health = DisplayHealth.Good);
