using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Account;

/// <summary>One registered device, as the sign-in window offers it for release.</summary>
/// <param name="Id">The stable device id; it is what a release names.</param>
/// <param name="Label">The server's name for the device.</param>
/// <param name="LastSeen">When the device last reached the server, already in words.</param>
/// <param name="IsStale">True once the slot is old enough that the UI says so.</param>
/// <param name="CanRelease">False when no refused sign-in is kept to release from.</param>
public sealed record DeviceLineViewModel(string Id, string Label, string LastSeen, bool IsStale, bool CanRelease)
{
    /// <summary>A full sentence for a slot that may no longer belong to a real device, or null.</summary>
    public string? Hint => IsStale ? Text.Get("SignIn_StaleHint") : null;

    public bool HasHint => Hint is not null;
}
