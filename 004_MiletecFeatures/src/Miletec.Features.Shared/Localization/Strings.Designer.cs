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
}
