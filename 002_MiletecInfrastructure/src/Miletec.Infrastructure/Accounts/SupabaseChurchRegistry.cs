/*
 * Looks up the church name for a signed-in account by posting to the account service's church-name
 * endpoint with the session's access token as a bearer credential. A missing HTTP client, a
 * non-success status, a transient network, cancellation or JSON error, and an unusable body each
 * become a failed Result with one of two catalog errors. A null session throws, and exception
 * types outside that transient list reach the caller.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Api.Json;
using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure.Accounts;

/// <summary>The church-name adapter: asks the account service for the name
/// it knows for the signed-in account.</summary>
public sealed class SupabaseChurchRegistry : IChurchRegistry
{
    private static class ErrorCatalog
    {
        public static readonly Error LookupFailed = new(
            "church_registry.unreachable", "The church could not be reached right now.");
        public static readonly Error InvalidResponse = new(
            "church_registry.protocol", "The church sent something unexpected.");
    }

    private readonly SupabaseHttp _http;
    private readonly ILogger<SupabaseChurchRegistry> _logger;

    public SupabaseChurchRegistry(SupabaseHttp http, ILogger<SupabaseChurchRegistry> logger)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<Result<string>> GetNameAsync(AccountSession session, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(session);
        var client = _http.Client;
        // A null client gives the same unreachable error as a network failure, so callers cannot
        // tell the two apart.
        if (client is null)
        {
            return Result<string>.Failure(ErrorCatalog.LookupFailed);
        }

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, AccountEndpoints.ChurchNameUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue(AccountAuthClient.BearerScheme, session.AccessToken);
            request.Content = JsonContent.Create(new Marker(), options: null);
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Any non-success status is logged with its numeric code and reported as unreachable,
            // not as a protocol error.
            if (!response.IsSuccessStatusCode)
            {
                AuthLog.LogLookupUnreachableStatus(_logger, (int)response.StatusCode);
                return Result<string>.Failure(ErrorCatalog.LookupFailed);
            }

            var answer = await response.Content
                .ReadFromJsonAsync(DeviceAuthJsonContext.Shared.ChurchNameResponse, cancellationToken)
                .ConfigureAwait(false);
            // A null body, or one whose Known flag is false, is a protocol error; only a known
            // name is passed through ChurchValidation.ShownName.
            return answer is not null && answer.Known
                ? Result<string>.Success(ChurchValidation.ShownName(answer.ChurchName))
                : Result<string>.Failure(ErrorCatalog.InvalidResponse);
        }
        catch (Exception exception) when (IsTransient(exception))
        {
            AuthLog.LogLookupNoConnection(_logger);
            return Result<string>.Failure(ErrorCatalog.LookupFailed);
        }
    }

    /// <summary>
    /// Cancellation is in this list, so a cancelled lookup returns LookupFailed instead of
    /// throwing; any other exception type propagates.
    /// </summary>
    private static bool IsTransient(Exception exception) =>
        exception is HttpRequestException or TaskCanceledException or OperationCanceledException
            or System.Text.Json.JsonException or NotSupportedException;
}
