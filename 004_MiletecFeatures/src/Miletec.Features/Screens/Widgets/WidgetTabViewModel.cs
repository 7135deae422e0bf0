using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Widgets;

/// <summary>
/// One tab of the widget panel: a group and the widgets filed into it. The
/// pills are the panel's own objects, shared rather than copied.
/// </summary>
public sealed class WidgetTabViewModel
{
    /// <summary>
    /// Initialises the tab for one group, filed with its widgets.
    /// </summary>
    /// <param name="group">Which group this tab shows.</param>
    /// <param name="pills">Its widgets in catalogue order; must not be null.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="pills"/> is null.
    /// </exception>
    public WidgetTabViewModel(WidgetGroup group, IReadOnlyList<WidgetPillViewModel> pills)
    {
        // The check runs before any property is set, so a tab never holds a null list and IsEmpty
        // can read Pills.Count without a null check.
        ArgumentNullException.ThrowIfNull(pills);

        // The group is not range-checked; any value other than Common, Songs or Bible gets the
        // media note from CanvasNote.
        Group = group;
        // Title is looked up once here, while CanvasNote looks its text up on every read.
        Title = WidgetNames.Group(group);
        // The list is kept by reference, so the tab shows the same pill objects the panel holds.
        Pills = pills;
    }

    /// <summary>
    /// The text shown when no widget is filed in this tab.
    /// </summary>
    public string EmptyMessage { get; } = Text.Get("Widgets_NoneInGroup");

    /// <summary>
    /// The group this tab shows.
    /// </summary>
    public WidgetGroup Group { get; }

    /// <summary>
    /// The heading of the tab — the group's translated name.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// The UIA id of the tab's radio button, keyed on the stable enum name so
    /// it is the same in any language.
    /// </summary>
    public string AutomationId => $"widget-tab-{Group}";

    /// <summary>
    /// The widgets filed into this tab.
    /// </summary>
    public IReadOnlyList<WidgetPillViewModel> Pills { get; }

    /// <summary>
    /// Whether no widget is filed here yet.
    /// </summary>
    public bool IsEmpty => Pills.Count is 0;

    /// <summary>
    /// The reminder shown with a group's widgets — the displays they drive, so
    /// the operator who tabs here knows where they land.
    /// </summary>
    public string CanvasNote => Group switch
    {
        WidgetGroup.Common => Text.Get("Widgets_ShowsCommon"),
        WidgetGroup.Songs => Text.Get("Widgets_ShowsSongs"),
        WidgetGroup.Bible => Text.Get("Widgets_ShowsBible"),
        _ => Text.Get("Widgets_ShowsMedia")
    };

    /// <inheritdoc/>
    public override string ToString() => Title;
}
