namespace Miletec.Core.Welcome;

/// <summary>The part of the day a greeting is for.</summary>
public enum DayPart
{
    SmallHours,
    Morning,
    Afternoon,
    Evening,
}
