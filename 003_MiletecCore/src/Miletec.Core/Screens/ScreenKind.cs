namespace Miletec.Core.Screens;

/// <summary>What a screen is made of. Stored by name.</summary>
public enum ScreenKind
{
    /// <summary>Widgets placed by hand.</summary>
    Designed,

    /// <summary>Tiles of the other screens.</summary>
    Multiview,
}
