namespace Miletec.Core.Screens;

/// <summary>Tells the outputs that a screen's design changed.</summary>
public interface IScreenDesignSignal
{
    event EventHandler? Changed;

    void NotifyChanged();
}
