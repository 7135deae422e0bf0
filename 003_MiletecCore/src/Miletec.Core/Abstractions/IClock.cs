namespace Miletec.Core.Abstractions;

/// <summary>The clock the program reads, so tests can stand still.</summary>
public interface IClock
{
    /// <summary>Now, in UTC.</summary>
    DateTimeOffset UtcNow { get; }
}
