using Miletec.Core.Screens;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// How a starter screen is shown — in the profile's language. Icons without
/// a translated name fall back to the English name from Miletec.Core.
/// </summary>
public static class ScreenNames
{
    public static string Starter(ScreenIcon icon) => icon switch
    {
        ScreenIcon.Audience => Text.Get("Screens_StarterAudience"),
        ScreenIcon.Stage => Text.Get("Screens_StarterStage"),
        ScreenIcon.LiveStream => Text.Get("Screens_StarterLiveStream"),
        _ => StarterScreens.EnglishName(icon),
    };
}
