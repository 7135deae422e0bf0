using Miletec.Core.Backgrounds;
using Miletec.Core.Primitives;

namespace Miletec.Core.Screens;

/// <summary>
/// One screen of the production, from the Screens catalogue. Free-form data like
/// a background — a width and height in pixels, nothing renderer-specific.
/// A production holds at most five screens, always exactly one of them the
/// <see cref="ScreenKind.Multiview"/> printed in the input lists, which is fixed
/// to the whole output and can be neither renamed, moved, nor deleted.
/// </summary>
public sealed record Screen(
    long Id,
    string Name,
    int CanvasWidth,
    int CanvasHeight,
    int Position,
    long? BackgroundItemId = null,
    string? DisplayId = null,
    ScreenIcon Icon = ScreenIcon.None,
    ScreenKind Kind = ScreenKind.Designed,
    double SafeMargin = 0)
{
    /// <summary>The Multiview screen is the fixed one, in every view of the app.</summary>
    public bool IsMultiview => Kind == ScreenKind.Multiview;

    /// <summary>The screen's canvas size, the way the picker and the inspector print it.</summary>
    public string CanvasLabel => string.Format(System.Globalization.CultureInfo.CurrentCulture, Wordings.ScreenCanvasSize, CanvasWidth, CanvasHeight);

    public override string ToString() => Name;
}

/// <summary>
/// The shape rules for screens.
/// </summary>
public static class ScreenValidation
{
    /// <summary>
    /// A production's full catalogue: the Multiview plus up to four working
    /// screens — five in all.
    /// </summary>
    public const int MaxScreens = 5;

    /// <summary>
    /// This is measured in UTF-16 chars, since it is compared against string.Length.
    /// </summary>
    public const int MaxNameLength = 60;

    // The canvas is any size from a small control surface up to 8K UHD; the bounds
    // are the edit box's, and a stored out-of-range size loads clamped, not rejected.
    public const int DefaultCanvasWidth = 1920;
    public const int DefaultCanvasHeight = 1080;
    public const int MinCanvasWidth = 320;
    public const int MinCanvasHeight = 180;
    public const int MaxCanvasWidth = 7680;
    public const int MaxCanvasHeight = 4320;

    public static readonly Error NameRequired = new(Wordings.ErrorScreenNameRequiredKind, Wordings.ErrorScreenNameRequiredMessage);
    /// <summary>
    /// The limit is formatted into the message once, in the culture current when the class is first
    /// used.
    /// </summary>
    public static readonly Error NameTooLong = new(Wordings.ErrorScreenNameTooLongKind, string.Format(System.Globalization.CultureInfo.CurrentCulture, Wordings.ErrorScreenNameTooLongMessage, MaxNameLength));
    public static readonly Error NameTaken = new(Wordings.ErrorScreenNameTakenKind, Wordings.ErrorScreenNameTakenMessage);

    /// <summary>The longest a display id is kept; anything longer is refused, not cut.</summary>
    public const int MaxDisplayIdLength = 256;

    /// <summary>Two screens are never bound to the same monitor, whatever their kind.</summary>
    public static readonly Error DisplayTaken = new(Wordings.ErrorScreenDisplayTakenKind, Wordings.ErrorScreenDisplayTakenMessage);

    /// <summary>A display id is a platform identifier taken as given; something blank or over-long is refused, not stored.</summary>
    public static readonly Error DisplayInvalid = new(Wordings.ErrorScreenDisplayInvalidKind, Wordings.ErrorScreenDisplayInvalidMessage);

    /// <summary>The Multiview is fixed — there is one, and nothing of it may be changed here.</summary>
    public static readonly Error MultiviewFixed = new(Wordings.ErrorScreenMultiviewFixedKind, Wordings.ErrorScreenMultiviewFixedMessage);

    /// <summary>A production holds no more than <see cref="MaxScreens"/> screens.</summary>
    public static readonly Error LimitReached = new(Wordings.ErrorScreenLimitReachedKind, string.Format(System.Globalization.CultureInfo.CurrentCulture, Wordings.ErrorScreenLimitReachedMessage, MaxScreens));

    /// <summary>
    /// Bounds whatever a production stored as its catalogue: duplicate ids ignored,
    /// at most <see cref="MaxScreens"/> working screens kept, and the Multiview kept
    /// even past the limit (it is the fixed one the view cannot do without).
    /// </summary>
    public static IReadOnlyList<Screen> Bounded(IEnumerable<Screen> screens)
    {
        ArgumentNullException.ThrowIfNull(screens);

        var result = new List<Screen>();
        Screen? multiview = null;
        var seen = new HashSet<long>();

        foreach (var screen in screens)
        {
            // An id is marked seen before the kind or cap check. A later entry that reuses the id
            // of a dropped screen is skipped as well. Null entries are skipped, but a null
            // sequence throws.
            if (screen is null || !seen.Add(screen.Id))
            {
                continue;
            }

            if (screen.IsMultiview)
            {
                // Only the first Multiview is kept. Any later Multiview with a different id is
                // dropped silently.
                multiview ??= screen;
                continue;
            }

            // Only working screens count toward MaxScreens, and the Multiview is added after this
            // cap, so the result can hold six entries: five working screens plus the Multiview.
            if (result.Count < MaxScreens)
            {
                result.Add(screen);
            }
        }

        if (multiview is not null)
        {
            // The Multiview always comes last, wherever it stood in the input. Working screens
            // keep their input order and are not sorted by Position.
            result.Add(multiview);
        }

        return result;
    }

    /// <summary>
    /// The canvas width a stored figure is actually used at — clamped to the allowed
    /// range, loading always succeeds. The edit box's constraints keep anything
    /// set through the app within it already; this only covers an imported or
    /// hand-edited file.
    /// </summary>
    public static int ClampCanvasWidth(long stored) => (int)Math.Clamp(stored, MinCanvasWidth, MaxCanvasWidth);

    /// <summary>The canvas height counterpart of <see cref="ClampCanvasWidth"/>.</summary>
    public static int ClampCanvasHeight(long stored) => (int)Math.Clamp(stored, MinCanvasHeight, MaxCanvasHeight);

    /// <summary>
    /// Validates a screen name the way backgrounds and clips are validated: required,
    /// short, a single line.
    /// </summary>
    public static Result<string> CleanName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<string>.Failure(NameRequired);
        }

        var cleaned = VisibleText.Line(name);
        // If cleaning leaves nothing, the name counts as missing, not as too long.
        if (cleaned.Length == 0)
        {
            return Result<string>.Failure(NameRequired);
        }

        // The limit applies to the cleaned text, so 60 chars pass and 61 fail.
        return cleaned.Length <= MaxNameLength
            ? Result<string>.Success(cleaned)
            : Result<string>.Failure(NameTooLong);
    }

    /// <summary>
    /// Validates a display id. It is a platform identifier — opaque to Miletec — so it is
    /// taken as given apart from trimming the whitespace around it; what the OS calls
    /// empty or over-long is not stored.
    /// </summary>
    public static Result<string> CleanDisplayId(string? displayId)
    {
        if (string.IsNullOrWhiteSpace(displayId))
        {
            return Result<string>.Failure(DisplayInvalid);
        }

        // Surrounding whitespace does not count toward the 256 limit. A 257-char id is refused
        // outright, not cut.
        var cleaned = displayId.Trim();
        return cleaned.Length <= MaxDisplayIdLength
            ? Result<string>.Success(cleaned)
            : Result<string>.Failure(DisplayInvalid);
    }
}
