/*
 * Looks up the screen editor's words and error texts in the embedded Wordings resources for the
 * current UI culture. Each property does a fresh lookup by its own name on every read, so a change
 * of UI culture shows on the next read.
 */
using System.Globalization;
using System.Resources;

namespace Miletec.Core;

/// <summary>The screens' words and error codes, over the embedded <c>Wordings.resx</c>.</summary>
internal static class Wordings
{
    /// <summary>
    /// A single manager, created when the class is first used. Its base name must match the
    /// embedded resource's manifest name for any lookup to find a string.
    /// </summary>
    private static ResourceManager ResourceManager { get; } = new("Miletec.Core.Wordings", typeof(Wordings).Assembly);

    /// <summary>"1920 × 1080": the canvas width and height.</summary>
    internal static string ScreenCanvasSize => Get(nameof(ScreenCanvasSize));

    /// <summary>
    /// Each error comes as a Kind and Message pair of separate strings, each looked up on its own.
    /// </summary>
    internal static string ErrorScreenNameRequiredKind => Get(nameof(ErrorScreenNameRequiredKind));
    internal static string ErrorScreenNameRequiredMessage => Get(nameof(ErrorScreenNameRequiredMessage));
    internal static string ErrorScreenNameTooLongKind => Get(nameof(ErrorScreenNameTooLongKind));

    /// <summary>Takes the longest name.</summary>
    internal static string ErrorScreenNameTooLongMessage => Get(nameof(ErrorScreenNameTooLongMessage));
    internal static string ErrorScreenNameTakenKind => Get(nameof(ErrorScreenNameTakenKind));
    internal static string ErrorScreenNameTakenMessage => Get(nameof(ErrorScreenNameTakenMessage));
    internal static string ErrorScreenDisplayTakenKind => Get(nameof(ErrorScreenDisplayTakenKind));
    internal static string ErrorScreenDisplayTakenMessage => Get(nameof(ErrorScreenDisplayTakenMessage));
    internal static string ErrorScreenDisplayInvalidKind => Get(nameof(ErrorScreenDisplayInvalidKind));
    internal static string ErrorScreenDisplayInvalidMessage => Get(nameof(ErrorScreenDisplayInvalidMessage));
    internal static string ErrorScreenMultiviewFixedKind => Get(nameof(ErrorScreenMultiviewFixedKind));
    internal static string ErrorScreenMultiviewFixedMessage => Get(nameof(ErrorScreenMultiviewFixedMessage));
    /// <summary>
    /// The message pairs with ErrorScreenLimitReachedKind, like the other errors.
    /// </summary>
    internal static string ErrorScreenLimitReachedKind => Get(nameof(ErrorScreenLimitReachedKind));

    /// <summary>Takes the most screens.</summary>
    internal static string ErrorScreenLimitReachedMessage => Get(nameof(ErrorScreenLimitReachedMessage));

    /// <summary>
    /// When the culture's resources have no such string, this returns the name itself, so a missing
    /// entry shows its key rather than null.
    /// </summary>
    private static string Get(string name) => ResourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
}
