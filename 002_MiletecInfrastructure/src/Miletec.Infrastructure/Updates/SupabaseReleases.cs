/*
 * Asks a remote function for the currently published release, using the session's access token as
 * a bearer token, and turns the answer into a Result. A missing client, a non-success status, an
 * unknown or null body and an unusable release all become the same Unreachable failure. A known
 * answer without a version or download URL is a success with null. Listed network, cancellation
 * and JSON exceptions are logged and mapped to Unreachable, while other exceptions reach the
 * caller.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;
using Miletec.Core.Updates;
using Miletec.Infrastructure.Accounts;

namespace Miletec.Infrastructure.Updates;

public sealed class SupabaseReleases : IReleaseFeed
{
    /// <summary>
    /// Every failure path returns this one error, so callers cannot tell causes apart and the
    /// detail reaches only the log.
    /// </summary>
    private static readonly Error Unreachable =
        new("releases.unreachable", "That didn’t come back. Try again.");

    private readonly SupabaseHttp http;
    private readonly ILogger<SupabaseReleases> logger;

    public SupabaseReleases(SupabaseHttp http, ILogger<SupabaseReleases> logger)
    {
        this.http = http ?? throw new ArgumentNullException(nameof(http));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<Result<ReleaseInfo?>> GetCurrentAsync(AccountSession session, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(session);
        var client = http.Client;
        if (client is null) return Result<ReleaseInfo?>.Failure(Unreachable);

        // This is awaited outside the try, so an exception thrown here reaches the caller instead
        // of becoming Unreachable.
        await http.ReadyAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "/functions/v1/release-current");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.AccessToken);
            request.Content = JsonContent.Create(new Marker(), options: null);

            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                ReleaseFeedLog.LogFeedStatusWarning(logger, (int)response.StatusCode);
                return Result<ReleaseInfo?>.Failure(Unreachable);
            }

            var body = await response.Content
                .ReadFromJsonAsync(ReleaseJsonContext.Shared.ReleaseResponse, cancellationToken)
                .ConfigureAwait(false);

            // A body whose Known flag is false counts as a failure, not as "no release".
            if (body is null || !body.Known) return Result<ReleaseInfo?>.Failure(Unreachable);

            var version = body.Version;
            var downloadUrl = body.DownloadUrl;
            // Success with null tells the caller that nothing is published, which differs from a
            // failure.
            if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(downloadUrl))
                return Result<ReleaseInfo?>.Success(null);      // no release published

            var release = new ReleaseInfo(version, body.ReleasedAt, downloadUrl, body.Notes);
            if (!release.IsUsable)
            {
                ReleaseFeedLog.LogUnreadableReleaseWarning(logger, LogText.FromOutside(version));
                return Result<ReleaseInfo?>.Failure(Unreachable);
            }
            return Result<ReleaseInfo?>.Success(release);
        }
        catch (Exception exception) when (IsRecoverable(exception))
        {
            ReleaseFeedLog.LogFeedUnreachable(logger);
            return Result<ReleaseInfo?>.Failure(Unreachable);
        }
    }

    /// <summary>
    /// Cancellation requested by the caller's token is caught here as well, so it returns a failure
    /// instead of throwing.
    /// </summary>
    private static bool IsRecoverable(Exception exception) => exception is HttpRequestException
        or TaskCanceledException or OperationCanceledException or System.Text.Json.JsonException
        or NotSupportedException;
}
