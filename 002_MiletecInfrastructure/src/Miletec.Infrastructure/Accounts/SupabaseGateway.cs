/*
 * Signs an account in or renews its session through GoTrue's token grants, and claims, lists and
 * gives back the account's device slots through database functions, with every request sent by the
 * shared SupabaseHttp. SignInAsync and RefreshAsync both run TokenAsync, which waits for the first
 * contact, posts the grant and turns the answer into a session or an AuthError. ClaimAsync posts
 * with the session's bearer token and, when the slots are full, calls DevicesAsync so the at-limit
 * outcome carries the list; ReleaseAsync gives one slot back. RefusalAsync maps a refusal's code,
 * and ReadAsync turns unreadable JSON into a default value.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Api.Json;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;

namespace Miletec.Infrastructure.Accounts;

/// <summary>The account service as Supabase answers it: GoTrue's password and refresh grants, and
/// the database functions that claim and give back the account's device slots.</summary>
/// <remarks>Miletec's own calls, no Supabase SDK. A refusal is read by its <c>error_code</c> into
/// an <see cref="AuthError"/>, never by its words.</remarks>
public sealed class SupabaseGateway : IAccountGateway
{
    /// <summary>
    /// Its Client being null is what IsConfigured reads, so one unconfigured connection makes every
    /// call here fail early.
    /// </summary>
    private readonly SupabaseHttp _http;
    /// <summary>
    /// Its Id goes into each claim and is compared with each listed slot to mark this computer's
    /// own.
    /// </summary>
    private readonly IDeviceIdentity _device;
    /// <summary>
    /// Source of "now" for a session's expiry and seen times.
    /// </summary>
    private readonly IClock _clock;
    private readonly ILogger<SupabaseGateway> _logger;

    public SupabaseGateway(SupabaseHttp http, IDeviceIdentity device, IClock clock, ILogger<SupabaseGateway> logger)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public bool IsConfigured => _http.Client is not null;

    /// <inheritdoc />
    public Task<SignInOutcome> SignInAsync(string email, string password, CancellationToken cancellationToken = default)
        => TokenAsync(
            AccountEndpoints.PasswordGrantUrl,
            () => JsonContent.Create(new SignInRequest(email, password), DeviceAuthJsonContext.Shared.SignInRequest),
            "sign-in", null, cancellationToken);

    /// <inheritdoc />
    public Task<SignInOutcome> RefreshAsync(AccountSession session, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        // Passing the session as previous makes TokenAsync keep its user id and e-mail and replace
        // only the tokens, the expiry and the seen time.
        return TokenAsync(
            AccountEndpoints.RefreshGrantUrl,
            () => JsonContent.Create(new RefreshRequest(session.RefreshToken), DeviceAuthJsonContext.Shared.RefreshRequest),
            "refresh", session, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<SignInOutcome> ClaimAsync(AccountSession session, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        // Returns NotConfigured instead of calling SendAsync, which would throw
        // InvalidOperationException without a client.
        if (!IsConfigured)
        {
            return SignInOutcome.Failed(AuthError.NotConfigured);
        }

        // The factory rebuilds the message and its content for each attempt, because a sent
        // request cannot be sent again. Unlike TokenAsync, this path does not wait for ReadyAsync.
        var (response, fault) = await _http.SendAsync(
            () => Authorized(AccountEndpoints.ClaimSlotUrl, session, JsonContent.Create(
                new ClaimRequest(_device.Id, _device.Label), DeviceAuthJsonContext.Shared.ClaimRequest)),
            "the device-slot claim", cancellationToken).ConfigureAwait(false);
        // No response means every attempt went unanswered; the fault says why.
        if (response is null)
        {
            return SignInOutcome.Unreachable(fault);
        }

        // The response is disposed before the device list is fetched below.
        using (response)
        {
            // Read by error_code first; for example a 401 with bad_jwt gives SessionRejected,
            // while a 403 with an unknown code falls to the status switch, which has no case for
            // 403, and gives Unexpected.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return SignInOutcome.Failed(await RefusalAsync(response, cancellationToken).ConfigureAwait(false));
            }

            // Any other failure, such as a 404 or a 5xx left after SendAsync's retries, is
            // ServiceUnavailable whatever the body says.
            if (!response.IsSuccessStatusCode)
            {
                AuthLog.LogSlotClaimFailed(_logger, (int)response.StatusCode);
                return SignInOutcome.Failed(AuthError.ServiceUnavailable);
            }

            // Null both for a body that is not JSON and for a JSON null.
            var claim = await ReadAsync(response, DeviceAuthJsonContext.Shared.ClaimResponse, cancellationToken).ConfigureAwait(false);
            if (claim is null)
            {
                AuthLog.LogUnexpectedResponse(_logger, "the device-slot claim");
                return SignInOutcome.Failed(AuthError.Unexpected);
            }

            // A held slot leaves the session unchanged.
            if (claim.Held)
            {
                AuthLog.LogDeviceSlotHeld(_logger);
                return SignInOutcome.Ok(session);
            }

            // A refusal falls out of the using block to fetch the slots already taken.
            AuthLog.LogDeviceSlotsFull(_logger);
        }

        IReadOnlyList<DeviceSlot> devices;
        try
        {
            // DevicesAsync throws HttpRequestException for no answer or a failed status, and
            // JsonException for a malformed list.
            devices = await DevicesAsync(session, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException)
        {
            // The refusal stands; only the list to choose from is missing.
            devices = [];
        }

        // The list may be empty when fetching it failed.
        return SignInOutcome.AtDeviceLimit(session, devices);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<DeviceSlot>> DevicesAsync(AccountSession session, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        // Throws rather than returning an empty list, so a caller cannot mistake this for an
        // account without devices.
        if (!IsConfigured)
        {
            throw new HttpRequestException("Supabase is not configured.");
        }

        // The list function needs only the bearer token, so the body is an empty object.
        var (response, fault) = await _http.SendAsync(
            () => Authorized(AccountEndpoints.ListSlotsUrl, session, JsonContent.Create(new Marker(), options: null)),
            "the device-slot list", cancellationToken).ConfigureAwait(false);
        // A using block accepts null; the null check follows inside it.
        using (response)
        {
            if (response is null)
            {
                throw new HttpRequestException($"The device slots could not be listed: {ConnectionFaults.Code(fault)}.");
            }

            // A failed status throws HttpRequestException, which ClaimAsync catches.
            response.EnsureSuccessStatusCode();
            // Read directly rather than through ReadAsync, so a malformed body throws
            // JsonException here; a JSON null gives an empty list.
            var listed = await response.Content
                .ReadFromJsonAsync(DeviceAuthJsonContext.Shared.IReadOnlyListTrackedLabel, cancellationToken)
                .ConfigureAwait(false) ?? [];
            // Entries with an empty or over-long id are dropped before Take, so MaxListed counts
            // only kept entries: of three entries where the second has a null id, the other two
            // remain. The last argument is true only for the slot whose id equals this computer's.
            return listed
                .Where(static device => !string.IsNullOrEmpty(device.DeviceId) && device.DeviceId.Length <= DeviceSlot.MaxIdLength)
                .Take(DeviceSlot.MaxListed)
                .Select(device => new DeviceSlot(device.DeviceId!, DeviceSlot.ShownLabel(device.Label ?? string.Empty),
                    device.LastSeen, device.DeviceId == _device.Id))
                .ToList();
        }
    }

    /// <inheritdoc />
    public async Task<bool> ReleaseAsync(AccountSession session, string deviceId, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        // An empty id throws ArgumentException before any request is made.
        ArgumentException.ThrowIfNullOrEmpty(deviceId);
        if (!IsConfigured)
        {
            // Unconfigured reads as not released, not as an exception.
            return false;
        }

        // The fault is dropped: every failure reads as false.
        var (response, _) = await _http.SendAsync(
            () => Authorized(AccountEndpoints.ReleaseSlotUrl, session, JsonContent.Create(
                new ReleaseRequest(deviceId), DeviceAuthJsonContext.Shared.ReleaseRequest)),
            "the device-slot release", cancellationToken).ConfigureAwait(false);
        using (response)
        {
            if (response is null || !response.IsSuccessStatusCode)
            {
                return false;
            }

            // A body that is not a readable boolean reads as default, false.
            var released = await ReadAsync(response, DeviceAuthJsonContext.Shared.Boolean, cancellationToken).ConfigureAwait(false);
            return released;
        }
    }

    /// <summary>
    /// previous is null for a fresh sign-in and is the old session for a refresh.
    /// </summary>
    private async Task<SignInOutcome> TokenAsync(
        string url, Func<HttpContent> body, string step, AccountSession? previous, CancellationToken cancellationToken)
    {
        if (!IsConfigured)
        {
            return SignInOutcome.Failed(AuthError.NotConfigured);
        }

        // The warm-up task is awaited with WaitAsync, so the caller's token can end the wait
        // early.
        await _http.ReadyAsync(cancellationToken).ConfigureAwait(false);
        // Only the client's default apikey header goes out, with no bearer token. The content
        // factory runs once per attempt, since disposing a request also disposes its content.
        var (response, fault) = await _http.SendAsync(
            () => new HttpRequestMessage(HttpMethod.Post, url) { Content = body() }, step, cancellationToken)
            .ConfigureAwait(false);
        if (response is null)
        {
            return SignInOutcome.Unreachable(fault);
        }

        using (response)
        {
            // Every failed status, including a 5xx that survived the retries, is read as a
            // refusal.
            if (!response.IsSuccessStatusCode)
            {
                return SignInOutcome.Failed(await RefusalAsync(response, cancellationToken).ConfigureAwait(false));
            }

            var token = await ReadAsync(response, DeviceAuthJsonContext.Shared.TokenResponse, cancellationToken).ConfigureAwait(false);
            // All three values must be non-empty; a missing user, or an empty id, gives
            // Unexpected. ExpiresIn is not checked.
            if (token is not { AccessToken.Length: > 0, RefreshToken.Length: > 0, User.Id.Length: > 0 })
            {
                AuthLog.LogUnexpectedResponse(_logger, step);
                return SignInOutcome.Failed(AuthError.Unexpected);
            }

            // The access token's life is counted on this computer's clock, as every check of it is.
            var now = _clock.UtcNow;
            // An ExpiresIn of 3600 read at 12:00 UTC gives an expiry of 13:00 UTC; an ExpiresIn of
            // 0 gives an expiry equal to now.
            var expires = now.AddSeconds(token.ExpiresIn);
            if (previous is null)
            {
                AuthLog.LogSignedIn(_logger);
                // A missing e-mail is kept as an empty string.
                return SignInOutcome.Ok(new AccountSession(token.User.Id, token.User.Email ?? string.Empty,
                    token.AccessToken, token.RefreshToken, expires, now, now));
            }

            // Renewed tokens are not yet proof of the licence: the device-slot claim verifies the session.
            return SignInOutcome.Ok((previous with
            {
                AccessToken = token.AccessToken,
                RefreshToken = token.RefreshToken,
                AccessExpiresUtc = expires,
            }).Seen(now));
        }
    }

    /// <summary>Reads the service's refusal by its stable code.</summary>
    private async Task<AuthError> RefusalAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // An unreadable body gives an empty code, which falls to the status switch.
        var refusal = await ReadAsync(response, DeviceAuthJsonContext.Shared.ErrorResponse, cancellationToken).ConfigureAwait(false);
        var code = refusal?.ErrorCode ?? string.Empty;
        // A 400 with invalid_credentials gives BadCredentials; a 429 with no code gives
        // TooManyAttempts; a 503 with an unknown code gives ServiceUnavailable.
        var error = code switch
        {
            "invalid_credentials" or "user_not_found" => AuthError.BadCredentials,
            "email_not_confirmed" => AuthError.EmailNotConfirmed,
            "user_banned" => AuthError.AccountDisabled,
            "over_request_rate_limit" => AuthError.TooManyAttempts,
            "refresh_token_not_found" or "refresh_token_already_used" or "session_not_found"
                or "session_expired" or "bad_jwt" => AuthError.SessionRejected,
            _ => response.StatusCode switch
            {
                HttpStatusCode.TooManyRequests => AuthError.TooManyAttempts,
                HttpStatusCode.Unauthorized => AuthError.SessionRejected,
                >= HttpStatusCode.InternalServerError => AuthError.ServiceUnavailable,
                _ => AuthError.Unexpected,
            },
        };
        AuthLog.LogSignInRefused(_logger, LogText.FromOutside(code), error.ToString());
        return error;
    }

    /// <summary>
    /// Malformed JSON and NotSupportedException both come back as default, null for records and
    /// false for a boolean; other exceptions reach the caller.
    /// </summary>
    private static async Task<T?> ReadAsync<T>(HttpResponseMessage response, JsonTypeInfo<T> type, CancellationToken cancellationToken)
    {
        try
        {
            return await response.Content.ReadFromJsonAsync(type, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is JsonException or NotSupportedException)
        {
            return default;
        }
    }

    /// <summary>
    /// Adds the session's access token as a bearer header on top of the apikey default header, on a
    /// new message each time it is called.
    /// </summary>
    private static HttpRequestMessage Authorized(string url, AccountSession session, HttpContent body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = body };
        request.Headers.Authorization = new AuthenticationHeaderValue(AccountAuthClient.BearerScheme, session.AccessToken);
        return request;
    }
}
