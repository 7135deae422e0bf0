using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shell;

/// <summary>
/// The confirmation shown when a screen is closed while the audience is looking at it.
/// The window and the other-screens detector must read off the same words and the same
/// action, so both ask through this.
/// </summary>
public static class ClosePrompt
{
    public static string Title => Text.Get("Close_Title");

    /// <summary>The label of the action that confirms.</summary>
    public static string ConfirmLabel => Text.Get("Close_Title");

    public static string Message(int liveScreens) => liveScreens switch
    {
        <= 0 => Text.Get("Close_Nothing"),
        1 => Text.Get("Close_One"),
        _ => Text.Format("Close_Many", liveScreens),
    };
}
