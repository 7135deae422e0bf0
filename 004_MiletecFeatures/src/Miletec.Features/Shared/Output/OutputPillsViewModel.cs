using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Core.Output;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// The row of output toggles: one small button per display, dot and
/// number, that says at a glance what the room is seeing.
///
/// The row is an image of <see cref="IOutputController.Screens"/>, not
/// a second copy of it, so the two cannot disagree: when the hardware
/// changes the event fires and every pill is redrawn from the truth.
/// Building the pills once at start was exactly how a display that was
/// not plugged in then would stay gray and wrong forever.
///
/// It is shared rather than owned by one dashboard because both
/// presenter dashboards have to hold it, and two copies would each
/// subscribe to <see cref="IOutputController.Changed"/>.
/// </summary>
public sealed partial class OutputPillsViewModel : ObservableObject
{
    private readonly IOutputController _outputs;

    public ObservableCollection<OutputPillViewModel> Items { get; } = new();

    public OutputPillsViewModel(IOutputController outputs)
    {
        _outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        _outputs.Changed += (_, _) => Refresh();
        Refresh();
    }

    /// <summary>
    /// Whether there is anything for the row to say. Zero screens is a
    /// real state: monitor enumeration returning nothing before any
    /// display exists is the normal case, and replacing a wall of
    /// disabled buttons with nothing is what avoided the flash.
    /// </summary>
    public bool HasAny => Items.Count > 0;

    [RelayCommand]
    private void Toggle(OutputPillViewModel? pill)
    {
        if (pill != null)
            _outputs.SetSending(pill.ScreenId, !pill.IsSending);
    }

    /// <summary>
    /// Redraws from the controller's list. The same screen keeps its
    /// pill and is refreshed in place; one that changes identity is
    /// replaced, so a monitor coming back does not inherit the state of
    /// the display that was unplugged in its place.
    /// </summary>
    private void Refresh()
    {
        var screens = _outputs.Screens;

        while (Items.Count > screens.Count)
            Items.RemoveAt(Items.Count - 1);

        for (var i = 0; i < screens.Count; i++)
        {
            var screen = screens[i];
            if (i >= Items.Count)
                Items.Add(new OutputPillViewModel(screen));
            else if (Items[i].ScreenId == screen.Id)
                Items[i].Apply(screen);
            else
                Items[i] = new OutputPillViewModel(screen);
        }

        OnPropertyChanged(nameof(HasAny));
    }
}

/// <summary>
/// One display's switch: a dot and its number, green while it is
/// sending and the recent-mode dot for the rest. Named for what the
/// room is seeing, not for the hardware, because the operator thinks
/// of "the stage screen", never of "NDI 2".
/// </summary>
public sealed partial class OutputPillViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateLabel))]
    private bool _isSending;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateLabel))]
    private bool _isConnected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateLabel))]
    [NotifyPropertyChangedFor(nameof(HasTrouble))]
    private bool _isCurrent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateLabel))]
    [NotifyPropertyChangedFor(nameof(HasTrouble))]
    private DisplayHealth _health;

    [ObservableProperty]
    private string _name;

    public OutputPillViewModel(OutputScreen screen)
    {
        ArgumentNullException.ThrowIfNull(screen);
        ScreenId = screen.Id;
        _name = screen.Name;
        _isSending = screen.IsSending;
        _isConnected = screen.IsConnected;
        _isCurrent = screen.IsCurrent;
        _health = screen.Health;
    }

    public long ScreenId { get; }

    /// <summary>
    /// Findable by UI automation as output-pill-1. The wiring tests
    /// press a button through this id rather than through the row's
    /// position, which would move with every monitor added.
    /// </summary>
    public string AutomationId => $"output-pill-{ScreenId}";

    /// <summary>
    /// Whether something is wrong with this screen: the program is not
    /// current here, or its health is anything but current.
    /// </summary>
    public bool HasTrouble => !IsCurrent || Health != DisplayHealth.Good;

    /// <summary>
    /// What the pill says of the room, for screen readers and for the
    /// tooltip: which screen is going out, and that the program is not
    /// currently there.
    /// </summary>
    public string StateLabel =>
        IsConnected switch
        {
            false => Text.Format("Output_NotConnected", Name),
            _ when Health is DisplayHealth.Disabled => Text.Format("Output_Recovering", Name),
            _ when !IsCurrent => Text.Format("Output_NotCurrent", Name),
            _ when Health is DisplayHealth.RuntimeUnavailable && IsSending => Text.Format("Output_Partial", Name),
            _ when IsSending => Text.Format("Output_GoingOut", Name),
            _ => Text.Format("Output_Stopped", Name),
        };

    /// <summary>
    /// Copies the freshly resolved screen onto this pill, keeping
    /// ScreenId. A window that stayed open while a pill still said
    /// "stopped" would teach the operator that the row lies.
    /// </summary>
    public void Apply(OutputScreen screen)
    {
        ArgumentNullException.ThrowIfNull(screen);
        Name = screen.Name;
        IsSending = screen.IsSending;
        IsConnected = screen.IsConnected;
        IsCurrent = screen.IsCurrent;
        Health = screen.Health;
    }
}
