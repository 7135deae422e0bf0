namespace Miletec.Core.Output;

/// <summary>How an output window is doing. Good and Occluded are the native engine's numbers.</summary>
public enum DisplayHealth
{
    /// <summary>Drawing and seen.</summary>
    Good = 0,

    /// <summary>Drawing, but covered.</summary>
    Occluded = 1,

    /// <summary>The window or its display is gone.</summary>
    Lost = 2,

    /// <summary>Not driven.</summary>
    Off = 3,

    /// <summary>Turned off while it recovers.</summary>
    Disabled = 4,

    /// <summary>The renderer is not available.</summary>
    RuntimeUnavailable = 5,
}
