using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Storage.Sqlite;

/// <summary>
/// The Library's file was refused rather than opened, by default because
/// a newer build wrote it.
/// </summary>
public sealed class LibraryRefusedException : Exception
{
    private readonly Error _error;

    /// <summary>
    /// Creates the exception with <paramref name="error" />'s message.
    /// </summary>
    public LibraryRefusedException(Error error)
        : base(error.Message) => _error = error;

    /// <summary>
    /// The error that describes the refusal.
    /// </summary>
    public Error Error => _error;

    public LibraryRefusedException() : this(
        Miletec.Core.Abstractions.LibraryErrors.TooNew)
    {
    }

    public LibraryRefusedException(string message)
        : base(message) => _error =
            Miletec.Core.Abstractions.LibraryErrors.TooNew;

    public LibraryRefusedException(
        string message,
        Exception innerException)
        : base(message, innerException) =>
        _error =
            Miletec.Core.Abstractions.LibraryErrors.TooNew;
}
