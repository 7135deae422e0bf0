using Miletec.Core.Abstractions;

namespace Miletec.Infrastructure.Time;

/// <summary>
/// The one place the real clock is read. Everything else takes an <see cref="IClock"/> so tests
/// control time.
/// </summary>
public sealed class SystemClock : IClock
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
