using System.Resources;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// The string catalog: a plain <see cref="ResourceManager"/> over the
/// catalog's embedded resources.
/// </summary>
internal static class Strings
{
    public static ResourceManager ResourceManager { get; } = new(
        "Miletec.Features.Shared.Localization.Strings", typeof(Strings).Assembly);

    internal static string? Camera_Idle => ResourceManager.GetString(nameof(Camera_Idle));

    internal static string? Camera_NoDevice => ResourceManager.GetString(nameof(Camera_NoDevice));

    internal static string? Camera_Receiving => ResourceManager.GetString(nameof(Camera_Receiving));

    internal static string? Camera_Silent => ResourceManager.GetString(nameof(Camera_Silent));

    internal static string? Screens_FitsWidget => ResourceManager.GetString(nameof(Screens_FitsWidget));

    internal static string? Screens_NdiAutoNote => ResourceManager.GetString(nameof(Screens_NdiAutoNote));

    internal static string? Screens_NdiOff => ResourceManager.GetString(nameof(Screens_NdiOff));

    internal static string? Screens_NdiOn => ResourceManager.GetString(nameof(Screens_NdiOn));

    internal static string? Screens_Px => ResourceManager.GetString(nameof(Screens_Px));

    internal static string? Screens_SentAt => ResourceManager.GetString(nameof(Screens_SentAt));
}
