namespace Miletec.Core.Primitives;

/// <summary>
/// Represents the outcome of an operation that produces a value: success carrying <typeparamref name="TValue"/> or
/// failure carrying a single recoverable <see cref="Error"/>.
/// </summary>
/// <typeparam name="TValue">The payload type of a successful result.</typeparam>
public readonly struct Result<TValue>
{
    private readonly TValue? value;

    private Result(bool success, TValue? value, Error error)
    {
        IsSuccess = success;
        this.value = value;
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
    /// The successful value. Accessing it on a failed result is a programming error.
    /// </summary>
    public TValue Value => IsSuccess
        ? value!
        : throw new InvalidOperationException("The result failed; it has no value.");

    /// <summary>
    /// Creates a successful result carrying the specified <paramref name="value"/>.
    /// </summary>
    public static Result<TValue> Success(TValue value) => new(true, value, Error.None);

    /// <summary>
    /// Creates a failed result carrying the specified <paramref name="error"/>.
    /// </summary>
    public static Result<TValue> Failure(Error error) => new(false, default, error);
}
