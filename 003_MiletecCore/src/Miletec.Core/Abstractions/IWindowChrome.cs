namespace Miletec.Core.Abstractions;

/// <summary>Colours a window's title bar where the system allows it.</summary>
public interface IWindowChrome
{
    /// <summary>Asks for the dark title bar.</summary>
    void UseDarkTitleBar(nint handle);

    /// <summary>Asks for a title bar of this colour.</summary>
    void UseTitleBarColour(nint handle, byte r, byte g, byte b);
}
