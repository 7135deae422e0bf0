using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Core.Live;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shared.Output;

/// <summary>One step button: what it says and how much it moves the clock.</summary>
public sealed record CountdownStep(string Label, int Minutes)
{
    /// <summary>The id the panel carries: "take" for a subtraction, "add" otherwise.</summary>
    public string AutomationId => Minutes < 0 ? $"countdown-take-{-Minutes}" : $"countdown-add-{Minutes}";
}

/// <summary>The go-clock panel: what it reads, what its buttons say, and for how long they are offered.</summary>
/// <remarks>
///     The buttons are the panel's whole vocabulary: one adding and one taking-away button for each
///     of the core's step sizes, and no typed duration.
/// </remarks>
public sealed partial class CountdownViewModel : ObservableObject
{
    private readonly ICountdownTimer _countdown;

    public CountdownViewModel(ICountdownTimer countdown)
    {
        _countdown = countdown ?? throw new ArgumentNullException(nameof(countdown));
        // There is one button per core step size, and the sign is carried by Minutes. The label
        // uses the minus sign, not a hyphen: a step of 5 gives "+5"/5/countdown-add-5 and
        // "−5"/-5/countdown-take-5.
        Additions = new List<CountdownStep>(Countdown.StepMinutes.Select(minutes => new CountdownStep($"+{minutes}", minutes))).AsReadOnly();
        Subtractions = new List<CountdownStep>(Countdown.StepMinutes.Select(minutes => new CountdownStep($"−{minutes}", -minutes))).AsReadOnly();
        _countdown.Changed += (_, _) => Refresh();
    }

    public string Title { get; } = Text.Get("Countdown_Title");

    /// <summary>The adding half of the clock's buttons, in the core's step order.</summary>
    public IReadOnlyList<CountdownStep> Additions { get; }

    /// <summary>The taking-away half of the clock's buttons, in the core's step order.</summary>
    public IReadOnlyList<CountdownStep> Subtractions { get; }

    public string Label => Core.Live.Countdown.Format(_countdown.State.Remaining);

    /// <summary>
    /// Any other status, Cleared included, reads as Countdown_None.
    /// </summary>
    public string StatusLabel => _countdown.State.Status switch
    {
        CountdownStatus.Ready => Text.Get("Countdown_Ready"),
        CountdownStatus.Running => Text.Get("Countdown_Running"),
        CountdownStatus.Finished => Text.Get("Countdown_Finished"),
        _ => Text.Get("Countdown_None")
    };

    public string ToggleLabel => _countdown.State.IsRunning
        ? Text.Get("Countdown_Pause")
        : Text.Get("Countdown_Start");

    public bool IsRunning => _countdown.State.IsRunning;

    /// <summary>
    /// Offered while running so it can pause, or when the state says it can start.
    /// </summary>
    public bool CanToggle => _countdown.State.IsRunning || _countdown.State.CanStart;

    /// <summary>
    /// Reset is offered whenever anything is set.
    /// </summary>
    public bool CanReset => _countdown.State.Status != CountdownStatus.Cleared;

    /// <summary>
    /// Subtraction buttons pass negative minutes.
    /// </summary>
    [RelayCommand]
    private void Adjust(int minutes) => _countdown.Adjust(TimeSpan.FromMinutes(minutes));

    [RelayCommand]
    private void Toggle() => _countdown.Toggle();

    [RelayCommand]
    private void Reset() => _countdown.Reset();

    /// <summary>
    /// Every property reads the timer's single state, so any change raises all six.
    /// </summary>
    private void Refresh()
    {
        OnPropertyChanged(nameof(Label));
        OnPropertyChanged(nameof(StatusLabel));
        OnPropertyChanged(nameof(ToggleLabel));
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(CanToggle));
        OnPropertyChanged(nameof(CanReset));
    }
}
