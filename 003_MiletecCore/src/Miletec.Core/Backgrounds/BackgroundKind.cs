namespace Miletec.Core.Backgrounds;

/// <summary>What a background file holds. Stored by name.</summary>
public enum BackgroundKind
{
    /// <summary>No background.</summary>
    None,

    Image,
    Video,
}
