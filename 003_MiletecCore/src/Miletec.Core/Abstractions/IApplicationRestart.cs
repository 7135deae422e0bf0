namespace Miletec.Core.Abstractions;

/// <summary>Starts the program again, for a change that needs a fresh start.</summary>
public interface IApplicationRestart
{
    /// <summary>Starts a new copy and lets this one go; false when it could not.</summary>
    bool Restart();
}
