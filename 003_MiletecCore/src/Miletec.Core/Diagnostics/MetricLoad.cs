namespace Miletec.Core.Diagnostics;

/// <summary>How loaded a reading says the machine is.</summary>
public enum MetricLoad
{
    Unknown,
    Calm,
    Busy,
    Strained,
}
