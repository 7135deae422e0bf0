namespace Miletec.Core.Primitives;

/// <summary>
/// Represents the outcome of an operation that produces no value: success or a single recoverable <see cref="Error"/>.
/// </summary>
public readonly struct Result
{
    private Result(bool success, Error error)
    {
        IsSuccess = success;
        Error = error;
    }

    /// <summary>
    /// Whether the operation succeeded.
    /// </summary>
    public bool IsSuccess { get; }

    /// <summary>
    /// Whether the operation failed.
    /// </summary>
    public bool IsFailure => !IsSuccess;

    /// <summary>
    /// The failure reason. Meaningful only when <see cref="IsFailure"/> is true.
    /// </summary>
    public Error Error { get; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static Result Success() => new(true, Error.None);

    /// <summary>
    /// Creates a failed result carrying the specified <paramref name="error"/>.
    /// </summary>
    public static Result Failure(Error error) => new(false, error);
}
