namespace Miletec.Core.Accounts;

/// <summary>
/// How a sign-in (or a check of one) came out — and, when it came out well,
/// the sign-in to keep (3.326.3).
/// </summary>
/// <remarks>
/// One shape for the whole ladder: the church is signed in or it is not. The
/// reason the service gave is carried here as a <see cref="AuthError"/>, never
/// read as words — the client must work in any language, and the service's
/// words may change.
/// </remarks>
public sealed record SignInOutcome
{
    private SignInOutcome(
        AuthError error,
        AccountSession? session,
        IReadOnlyList<DeviceSlot> devices,
        ConnectionFault fault = ConnectionFault.None)
    {
        Error = error;
        Fault = fault;
        Session = session;
        Devices = devices;
    }

    /// <summary>What came out wrong, or <see cref="AuthError.None"/> when it signed in or re-checked.</summary>
    public AuthError Error { get; }

    /// <summary>
    /// The plain-words detail when <see cref="Error"/> is
    /// <see cref="AuthError.Offline"/> — <see cref="ConnectionFault.None"/> when
    /// the error is not that, or when there was no such detail to be had (3.333).
    /// </summary>
    public ConnectionFault Fault { get; }

    /// <summary>
    /// The sign-in to keep, on success. On an error that still reached the
    /// service, the sign-in as it stands now — updated where the attempt got
    /// that far, so the church's clock and its stay of execution carry on
    /// rather than being lost over one failed attempt. Null when the attempt
    /// never reached the service at all.
    /// </summary>
    public AccountSession? Session { get; }

    /// <summary>The older machines holding this church's stay of execution, when the service was asked — at the limit, so the church can choose which to sign out.</summary>
    public IReadOnlyList<DeviceSlot> Devices { get; }

    /// <summary>Whether this is a sign-in the church can use.</summary>
    public bool Succeeded => Error == AuthError.None && Session is not null;

    public static SignInOutcome Ok(AccountSession session) => new(AuthError.None, session, []);

    public static SignInOutcome Failed(AuthError error) => new(error, null, []);

    /// <summary>
    /// A failure that never reached the service and has nothing to hand back —
    /// so <see cref="Session"/> stays null, exactly as it is for
    /// <see cref="Failed"/> (3.333).
    /// </summary>
    public static SignInOutcome Unreachable(ConnectionFault fault)
        => new(AuthError.Offline, null, [], fault);

    /// <summary>
    /// A failure that still carries a real sign-in worth keeping — the
    /// <c>lastVerifiedUtc</c> advance from a recheck that reached the service,
    /// even though it said no. Never pass a fresh, unverified session here.
    /// </summary>
    public static SignInOutcome FailedAfterRenewal(
        AuthError error, AccountSession renewed, ConnectionFault fault = ConnectionFault.None)
    {
        ArgumentNullException.ThrowIfNull(renewed);
        return error == AuthError.None
            ? throw new ArgumentOutOfRangeException(nameof(error), "Use Ok(...) for a successful attempt.")
            : new SignInOutcome(error, renewed, [], fault);
    }

    public static SignInOutcome AtDeviceLimit(AccountSession session, IReadOnlyList<DeviceSlot> devices)
    {
        ArgumentNullException.ThrowIfNull(session);
        return new SignInOutcome(AuthError.DeviceLimitReached, session, devices);
    }

    /// <summary>What the church reads — once, not once per attempt — in plain words (3.337). The fault's own detail is in <see cref="Detail"/>.</summary>
    public string Message => Error switch
    {
        AuthError.None => string.Empty,
        AuthError.BadCredentials => "That email and password do not match a Miletec account.",
        AuthError.AccountDisabled => "This account has been turned off. Ask your church to turn it back on.",
        AuthError.EmailNotConfirmed => "Confirm your email first — the link is on its way.",
        AuthError.DeviceLimitReached => $"This account is already signed in on {DeviceSlot.MaxPerAccount} computers." + " Sign one out, or wait for it to pass.",
        AuthError.Offline => "Could not reach Miletec's sign-in. Check the internet connection, then try again.",
        AuthError.GraceExpired => "This church last reached the internet over a month ago. Connect to it again to keep playing.",
        AuthError.SessionRejected => "This computer was signed out, and the service will not say why. Sign in again — and if it keeps happening, ask whoever looks after the network.",
        AuthError.TooManyAttempts => "Too many sign-in attempts from this address. Wait a while, then try again.",
        AuthError.ServiceUnavailable => "Miletec's sign-in is not available right now. Try again shortly.",
        AuthError.NotConfigured => "This Miletec build has no sign-in. Check with whoever gave it to you.",
        _ => "Could not sign in.",
    };

    /// <summary>The specific reason when the church can be told one (3.333) — the offline surface shows it beneath <see cref="Message"/>.</summary>
    public string Detail => ConnectionFaults.Describe(Fault);

    /// <summary>Whether there is a <see cref="Detail"/> to show.</summary>
    public bool HasDetail => Detail.Length > 0;
}
