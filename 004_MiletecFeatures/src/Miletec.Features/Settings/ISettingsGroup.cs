namespace Miletec.Features.Settings;

/// <summary>
/// A settings page that needs to refresh its state when it is opened.
/// </summary>
public interface ISettingsGroup
{
    /// <summary>
    /// Called when the page is opened, to re-read whatever state it shows.
    /// </summary>
    void Opened();
}
