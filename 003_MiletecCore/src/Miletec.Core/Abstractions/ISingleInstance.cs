namespace Miletec.Core.Abstractions;

/// <summary>Keeps one copy of the program running at a time.</summary>
public interface ISingleInstance : IDisposable
{
    /// <summary>Claims the program for this copy, waiting up to the patience for a closing copy to let go.</summary>
    bool TryClaim(TimeSpan patience);

    /// <summary>The claim is held by something that is not a copy of the program for this user.</summary>
    bool HeldByStranger { get; }

    /// <summary>Asks the running copy to come forward.</summary>
    void WakeExisting();

    /// <summary>Raised when another copy asks this one to come forward.</summary>
    event EventHandler? WakeRequested;
}
