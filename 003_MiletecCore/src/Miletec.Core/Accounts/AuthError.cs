namespace Miletec.Core.Accounts;

/// <summary>Why a sign-in or a re-check did not succeed.</summary>
public enum AuthError
{
    /// <summary>It succeeded.</summary>
    None,

    /// <summary>The email and password do not match.</summary>
    BadCredentials,

    /// <summary>The account was turned off.</summary>
    AccountDisabled,

    /// <summary>The email is not confirmed yet.</summary>
    EmailNotConfirmed,

    /// <summary>Every device slot of the account is taken.</summary>
    DeviceLimitReached,

    /// <summary>The service could not be reached.</summary>
    Offline,

    /// <summary>The offline grace ran out.</summary>
    GraceExpired,

    /// <summary>The service is throttling sign-ins from here.</summary>
    TooManyAttempts,

    /// <summary>The service answered that it is not available.</summary>
    ServiceUnavailable,

    /// <summary>This build has no sign-in service.</summary>
    NotConfigured,

    /// <summary>The service no longer accepts the saved session.</summary>
    SessionRejected,

    /// <summary>Something nobody planned for.</summary>
    Unexpected,

    /// <summary>The operator stopped the sign-in.</summary>
    Cancelled,
}
