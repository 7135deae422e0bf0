using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Displays;

/// <summary>
/// One row in a screen's display picker: a display device (or the blank
/// "not assigned" choice), labelled with what it is and whether some other
/// screen already uses it.
/// </summary>
public sealed class DisplayOptionViewModel
{
    private DisplayOptionViewModel(string label, string? displayId, bool isAvailable)
    {
        Label = label;
        DisplayId = displayId;
        IsAvailable = isAvailable;
    }

    /// <summary>
    /// Blank — the operator chooses to leave the screen on the control
    /// surface. Always offered.
    /// </summary>
    public static DisplayOptionViewModel None { get; } =
        new DisplayOptionViewModel(Text.Get("Display_NotAssigned"),
            displayId: null, isAvailable: true);

    /// <summary>
    /// A display nobody is using.
    /// </summary>
    /// <param name="display">The display device; must not be null.</param>
    /// <param name="ordinal">One-based position to show, or null for the name alone.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="display"/> is null.
    /// </exception>
    public static DisplayOptionViewModel Free(DisplayDevice display, int? ordinal = null)
    {
        ArgumentNullException.ThrowIfNull(display);
        return new DisplayOptionViewModel(Describe(display, ordinal), display.Id, true);
    }

    /// <summary>
    /// A display another screen is already using. Selectable anyway — the
    /// same display can serve several screens — but worth saying.
    /// </summary>
    /// <param name="display">The display device; must not be null.</param>
    /// <param name="screenName">The screen already using it.</param>
    /// <param name="ordinal">One-based position to show, or null for the name alone.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="display"/> is null.
    /// </exception>
    public static DisplayOptionViewModel Taken(DisplayDevice display, string screenName, int? ordinal = null)
    {
        ArgumentNullException.ThrowIfNull(display);
        return new DisplayOptionViewModel(
            Text.Format("Display_UsedBy", Describe(display, ordinal), screenName),
            display.Id, false);
    }

    /// <summary>
    /// The screen's assigned display is not connected right now — kept
    /// selectable, so the operator can leave it assigned intentionally and it
    /// stays marked as assigned in the picker rather than vanishing from it.
    /// </summary>
    /// <param name="displayId">The assigned display device name.</param>
    public static DisplayOptionViewModel Missing(string displayId)
    {
        return new DisplayOptionViewModel(
            Text.Get("Display_Missing"), displayId, true);
    }

    /// <summary>
    /// The text the operator reads for this row.
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// The display device name this row stands for, or <see langword="null"/>
    /// for the blank choice — the screen's <c>DisplayId</c>, as it will be
    /// saved.
    /// </summary>
    public string? DisplayId { get; }

    /// <summary>
    /// Whether no other screen is using this display. Only a display another
    /// screen already uses is marked unavailable; it stays selectable.
    /// </summary>
    public bool IsAvailable { get; }

    /// <inheritdoc/>
    public override string ToString() => Label;

    /// <summary>
    /// The row's text: the display's name, its number when known, and its
    /// resolution — worded as this computer's own screen for the primary.
    /// </summary>
    private static string Describe(DisplayDevice display, int? ordinal)
    {
        string name = ordinal is { } number ? $"{display.Name} {number}" : display.Name;
        return display.IsPrimary
            ? Text.Format("Display_ThisComputer", name, display.ResolutionLabel)
            : name + " (" + display.ResolutionLabel + ")";
    }
}
