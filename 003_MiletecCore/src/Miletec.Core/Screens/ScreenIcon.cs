namespace Miletec.Core.Screens;

/// <summary>The icon a screen shows. Stored by name.</summary>
public enum ScreenIcon
{
    None,
    Audience,
    Stage,
    LiveStream,
}
