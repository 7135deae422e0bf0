namespace Miletec.Core.Screens;

/// <summary>The displays attached.</summary>
public interface IDisplayCatalog
{
    /// <summary>Raised when a display comes or goes.</summary>
    event EventHandler? Changed;

    IReadOnlyList<DisplayDevice> List();
}
