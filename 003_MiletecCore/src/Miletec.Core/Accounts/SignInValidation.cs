namespace Miletec.Core.Accounts;

/// <summary>
/// Checking what has been typed, before Miletec asks anyone else to.
/// </summary>
/// <remarks>
/// Kept apart from the window so it is tested here rather than only by
/// watching the window answer.
/// </remarks>
public static class SignInValidation
{
    /// <summary>The longest an email address may be — longer is not an address anyone has.</summary>
    public const int MaxEmail = 254;

    /// <summary>
    /// The longest a password may be. Longer is not rejected quietly — a
    /// paste this long is either wrong or worth refusing outright.
    /// </summary>
    public const int MaxPassword = 512;

    /// <summary>The shortest a password may be.</summary>
    public const int MinPassword = 6;

    /// <summary>Why this email has no hope, or null when it is sensible enough to send.</summary>
    /// <remarks>Only what no correct address fails: one <c>@</c> with something before it and a <c>.</c> after. Anything
    /// stricter says <b>"that is not an email"</b> to a church at the worst moment.</remarks>
    public static string? EmailProblem(string? email)
    {
        string trimmed = (email ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return "Type your email first.";
        }

        if (trimmed.Length > MaxEmail)
        {
            return "That email is too long — check what you pasted.";
        }

        int at = trimmed.IndexOf('@', StringComparison.Ordinal);
        if (at <= 0 || at == trimmed.Length - 1 || trimmed.IndexOf('@', at + 1) >= 0)
        {
            return "That is not an email — it should look like name@church.org.";
        }

        return trimmed.AsSpan(at + 1).Contains('.') ? null : "That is not an email — it should look like name@church.org.";
    }

    /// <summary>Why this password has no hope, or null when it is worth sending.</summary>
    /// <remarks>Counts the characters a paste gave — the caller counts what it holds, never reading the copy back off the screen.</remarks>
    public static string? PasswordProblem(string? password) => PasswordLengthProblem((password ?? string.Empty).Length);

    /// <summary>Why a password of this many characters has no hope, or null.</summary>
    /// <remarks>For the caller that has only the count of the characters.</remarks>
    public static string? PasswordLengthProblem(int length) => length switch
    {
        <= 0 => "Type your password first.",
        <= MaxPassword => null,
        _ => $"Passwords are at most {MaxPassword} characters — check what you pasted.",
    };

    /// <summary>The email exactly as the service compares it — trimmed and lower-cased, nothing else.</summary>
    public static string NormaliseEmail(string? email) => (email ?? string.Empty).Trim().ToLowerInvariant();
}
