using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Widgets;

/// <summary>
/// The widget side panel: every widget for the selected canvas, one tab per
/// <see cref="WidgetGroup"/>, behind a mutual-exclusion switcher.
/// <para>
/// Extends <see cref="ObservableObject"/>: the pill collection and the tab
/// list are bound, and the selected tab is two-way bound — its setter raises
/// the matching <see cref="GroupChanged"/>.
/// </para>
/// </summary>
public sealed partial class WidgetsViewModel : ObservableObject
{
    /// <summary>
    /// Initialises the panel, creating every pill and tab.
    /// </summary>
    public WidgetsViewModel()
    {
        Pills = [];
        foreach (WidgetKind kind in WidgetCatalog.All)
        {
            Pills.Add(new WidgetPillViewModel(kind, OnToggleRequested));
        }

        List<WidgetTabViewModel> tabs = [];
        tabs.AddRange(WidgetCatalog.Groups.Select(group =>
        {
            List<WidgetPillViewModel> groupPills = [];
            groupPills.AddRange(Pills.Where(pill =>
                WidgetCatalog.GroupOf(pill.Kind) == group));
            return new WidgetTabViewModel(group, groupPills);
        }));
        Tabs = tabs;
        SelectedTab = Tabs[0];
    }

    /// <summary>
    /// Fires when the operator clicks a widget's toggle, naming which.
    /// </summary>
    public event EventHandler<WidgetKind>? ToggleRequested;

    /// <summary>
    /// Fires when the switcher moves to another tab, naming the group shown.
    /// </summary>
    public event EventHandler<WidgetGroup>? GroupChanged;

    /// <summary>
    /// The heading of the whole panel.
    /// </summary>
    public string Title { get; } = Text.Get("Widgets_Title");

    /// <summary>
    /// Every widget button, in catalogue order. Tabs share these objects
    /// rather than holding copies, so a refresh updates the selected tab's
    /// pills too.
    /// </summary>
    public ObservableCollection<WidgetPillViewModel> Pills { get; }

    /// <summary>
    /// Every tab, one per group, in catalogue order — ready for an
    /// <c>ItemsSource</c>.
    /// </summary>
    public IReadOnlyList<WidgetTabViewModel> Tabs { get; }

    /// <summary>
    /// The text shown when no canvas is selected, so there is nothing to add
    /// a widget to.
    /// </summary>
    public string EmptyMessage { get; } = Text.Get("Widgets_SelectScreen");

    /// <summary>
    /// The last result shown in the panel, if any.
    /// </summary>
    [ObservableProperty]
    public partial string? StatusMessage { get; set; }

    /// <summary>
    /// The tab currently shown. Two-way bound; changes notify
    /// <see cref="GroupChanged"/>.
    /// </summary>
    [ObservableProperty]
    public partial WidgetTabViewModel SelectedTab { get; set; }

    partial void OnSelectedTabChanged(WidgetTabViewModel value)
    {
        if (value is null)
        {
            SelectedTab = Tabs[0];
            return;
        }

        GroupChanged?.Invoke(this, value.Group);
    }

    /// <summary>
    /// Re-reads the active widgets from the selected canvas: each pill's
    /// highlight, and the whole bar's availability.
    /// </summary>
    /// <param name="activeKinds">The widgets on the selected canvas; must not be null.</param>
    /// <param name="hasScreen">Whether a canvas is selected at all.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="activeKinds"/> is null.
    /// </exception>
    public void Update(IReadOnlyCollection<WidgetKind> activeKinds, bool hasScreen)
    {
        ArgumentNullException.ThrowIfNull(activeKinds);

        foreach (WidgetPillViewModel pill in Pills)
        {
            pill.IsActive = activeKinds.Contains(pill.Kind);
            pill.IsEnabled = hasScreen;
        }
    }

    private void OnToggleRequested(WidgetKind kind) => ToggleRequested?.Invoke(this, kind);
}
