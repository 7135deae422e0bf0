using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Widgets;

/// <summary>
/// One toggle in the side panel: a widget kind, whether it currently sits on
/// the selected canvas, and how to flip that. The kind is its identity.
/// Extends <see cref="ObservableObject"/> so the view binds the active
/// highlight and the availability.
/// </summary>
public sealed partial class WidgetPillViewModel : ObservableObject
{
    private readonly Action<WidgetKind> _toggle;

    /// <summary>
    /// Initialises the pill for one kind.
    /// </summary>
    /// <param name="kind">Which widget this pill toggles.</param>
    /// <param name="toggle">Flips the widget on the canvas; must not be null.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="toggle"/> is null.
    /// </exception>
    public WidgetPillViewModel(WidgetKind kind, Action<WidgetKind> toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);

        _toggle = toggle;
        Kind = kind;
        DisplayName = WidgetNames.Name(kind);
        AutomationId = WidgetCatalog.DisplayName(kind);
    }

    /// <summary>
    /// Which widget this pill toggles — its identity.
    /// </summary>
    public WidgetKind Kind { get; }

    /// <summary>
    /// The UIA id, which is <see cref="WidgetCatalog.DisplayName"/> — the
    /// name in code, so it is the same in any language.
    /// </summary>
    public string AutomationId { get; }

    /// <summary>
    /// The translated name the operator reads on the pill.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Whether the widget currently sits on the selected canvas — the pill's
    /// latched, highlighted state.
    /// </summary>
    [ObservableProperty]
    public partial bool IsActive { get; set; }

    /// <summary>
    /// Whether a canvas is selected at all. With nothing to add a widget to,
    /// every widget button disables at once.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleCommand))]
    public partial bool IsEnabled { get; set; }

    [RelayCommand(CanExecute = nameof(IsEnabled))]
    private void Toggle() => _toggle(Kind);
}
