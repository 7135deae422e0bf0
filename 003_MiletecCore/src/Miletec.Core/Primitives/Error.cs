using System.Collections.Generic;
namespace Miletec.Core.Primitives;

/// <summary>
/// A value describing a recoverable failure that crossed a boundary without an exception.
/// </summary>
/// <param name="Code">A stable, machine-readable code.</param>
/// <param name="Message">A human-readable description that is safe to log or show.</param>
public readonly record struct Error(string Code, string Message)
{
    /// <summary>
    /// Placeholder values to fill into the translated message, in order, or null when there are none.
    /// </summary>
    public IReadOnlyList<object?>? Arguments { get; init; }

    /// <summary>
    /// The error that means nothing went wrong.
    /// </summary>
    public static readonly Error None = new(string.Empty, string.Empty);

    /// <summary>
    /// Whether this value describes a failure.
    /// </summary>
    public bool IsError => !string.IsNullOrEmpty(Code);

    /// <summary>
    /// Two errors are the same when their code and message are; the arguments do not count.
    /// </summary>
    public bool Equals(Error other) =>
        string.Equals(Code, other.Code, StringComparison.Ordinal)
        && string.Equals(Message, other.Message, StringComparison.Ordinal);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Code, Message);

    /// <summary>
    /// The code and message, so a failed <see cref="Result"/> reads naturally in a log line instead of as its type
    /// name.
    /// </summary>
    public override string ToString() => IsError ? $"{Code}: {Message}" : "no error";
}
