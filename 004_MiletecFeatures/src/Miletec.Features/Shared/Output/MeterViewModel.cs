using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Output;

namespace Miletec.Features.Shared.Output;

/// <summary>
///     One audio meter, bound into the panels where the leader expects to read it.
/// </summary>
/// <remarks>
///     Values here are fractions in [0, 1], as <see cref="AudioLevel.Fraction" /> shapes them.
///     Nothing in this view model knows what the source is.
/// </remarks>
public sealed partial class MeterViewModel : ObservableObject
{
    public MeterViewModel(string key)
    {
        // A null key is rejected here so Read never hands one to the meters.
        Key = key ?? throw new ArgumentNullException(nameof(key));
    }

    /// <summary>The key this meter reads from <see cref="IAudioMeters" />.</summary>
    public string Key { get; }

    /// <summary>Shows <paramref name="level" />, or nothing when there is no signal.</summary>
    public void Show(AudioLevel? level)
    {
        HasSound = level is not null;
        // Both bars drop to zero when there is no signal, so a stale level never reappears when
        // the bar is shown again.
        Left = level is null ? 0 : AudioLevel.Fraction(level.Value.Left);
        Right = level is null ? 0 : AudioLevel.Fraction(level.Value.Right);
    }

    /// <summary>Reads <see cref="Key" /> from <paramref name="meters" /> and shows that.</summary>
    public void Read(IAudioMeters meters)
    {
        // Checked before reading, so a null source leaves the shown values untouched.
        ArgumentNullException.ThrowIfNull(meters);
        Show(meters.Read(Key));
    }

    /// <summary>Left channel, as a fraction of the bar.</summary>
    [ObservableProperty]
    private double _left;

    /// <summary>Right channel, as a fraction of the bar.</summary>
    [ObservableProperty]
    private double _right;

    /// <summary>False hides the bar: there is no signal, which is different from a signal at the floor.</summary>
    [ObservableProperty]
    private bool _hasSound;
}
