using Miletec.Core.Screens;



namespace Miletec.Features.Shared.Live;



/// <summary>

/// Carries the news that the screen design has been changed and saved.

/// </summary>

public sealed class ScreenDesignSignal : IScreenDesignSignal

{

    public event EventHandler Changed;



    /// <summary>
    /// Raised synchronously on the caller's thread. With no listeners it does nothing.
    /// </summary>
    public void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);

}
