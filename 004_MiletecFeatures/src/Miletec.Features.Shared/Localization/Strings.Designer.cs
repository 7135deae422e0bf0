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

    // The typed entries the code names with nameof.
    internal static string Camera_Idle => Text.Get(nameof(Camera_Idle));

    internal static string Camera_NoDevice => Text.Get(nameof(Camera_NoDevice));

    internal static string Camera_Receiving => Text.Get(nameof(Camera_Receiving));

    internal static string Camera_Silent => Text.Get(nameof(Camera_Silent));

    internal static string Screens_FitsWidget => Text.Get(nameof(Screens_FitsWidget));

    internal static string Screens_NdiAutoNote => Text.Get(nameof(Screens_NdiAutoNote));

    internal static string Screens_NdiOff => Text.Get(nameof(Screens_NdiOff));

    internal static string Screens_NdiOn => Text.Get(nameof(Screens_NdiOn));

    internal static string Screens_Px => Text.Get(nameof(Screens_Px));

    internal static string Screens_SentAt => Text.Get(nameof(Screens_SentAt));
}
