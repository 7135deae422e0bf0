namespace Miletec.Core.Live;

/// <summary>The countdown shown on screens.</summary>
public interface ICountdownTimer
{
    event EventHandler? Changed;

    Countdown State { get; }

    void Adjust(TimeSpan by);

    /// <summary>Starts or pauses it.</summary>
    void Toggle();

    /// <summary>Clears it.</summary>
    void Reset();
}
