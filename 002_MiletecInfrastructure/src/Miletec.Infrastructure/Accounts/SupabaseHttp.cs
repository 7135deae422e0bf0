/*
 * Holds the single HttpClient to the Supabase project, or none when the options are not
 * configured, and sends every request of the account layer. SendAsync rebuilds the request for
 * each attempt, retries unanswered and 5xx requests within one shared time budget, and turns a
 * failure into a ConnectionFault. ConnectAsync opens each connection by racing the resolved
 * addresses. Inspect records each certificate the server presents in _presented, which SendAsync
 * clears before each attempt and ReadFault reads to judge a failed handshake. ReadyAsync runs
 * WarmUpAsync once per instance, a health request that opens the first connection.
 */
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;

namespace Miletec.Infrastructure.Accounts;

/// <summary>The one connection to the Supabase project: an <see cref="HttpClient"/> at its address
/// with its public key, or none while the settings name no project.</summary>
/// <remarks>Connections race IPv6 and IPv4 (<see cref="ConnectionRacer"/>); a request that reaches
/// nobody is tried again as <see cref="ContactAttempts"/> says, and its failure is read into a
/// <see cref="ConnectionFault"/>, a refused secure connection by what it presented (<see cref="TlsVerdict"/>).</remarks>
public sealed class SupabaseHttp : IDisposable
{
    private readonly IClock _clock;
    private readonly ILogger<SupabaseHttp> _logger;
    /// <summary>
    /// Lazy starts WarmUpAsync on the first ReadyAsync call; later callers await that same task.
    /// </summary>
    private readonly Lazy<Task> _ready;

    /// <summary>What the secure connection last presented, kept to read a refusal by.</summary>
    private volatile TlsCertificate? _presented;

    public SupabaseHttp(SupabaseOptions options, IClock clock, ILogger<SupabaseHttp> logger)
    {
        ArgumentNullException.ThrowIfNull(options);
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Created even when unconfigured; WarmUpAsync then returns at once.
        _ready = new Lazy<Task>(WarmUpAsync);
        // Returning here leaves Client null, which SupabaseGateway reads as not configured.
        if (!options.IsConfigured)
        {
            AuthLog.LogSignInUnavailable(_logger, "the settings name no Supabase address and key");
            return;
        }

        // After five minutes a pooled connection is retired, so the next one resolves the name and
        // races the addresses again.
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = ConnectAsync,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            SslOptions = new SslClientAuthenticationOptions { RemoteCertificateValidationCallback = Inspect },
        };
        // Url is non-null here because IsConfigured parsed it. The client's Timeout equals the
        // budget SendAsync places on all attempts together, so no single attempt outlasts it.
        Client = new HttpClient(handler) { BaseAddress = new Uri(options.Url!), Timeout = ContactAttempts.Budget };
        // The public key goes out as a default header on every request.
        Client.DefaultRequestHeaders.Add(AccountAuthClient.ApiKeyHeader, options.AnonKey);
    }

    /// <summary>The client at the project's address, or <c>null</c> while none is configured.</summary>
    public HttpClient? Client { get; }

    /// <summary>Completes once the first contact of this run has been made or has failed: it pays
    /// for proxy discovery, DNS and TLS once, and never throws.</summary>
    public Task ReadyAsync(CancellationToken cancellationToken) => _ready.Value.WaitAsync(cancellationToken);

    /// <summary>Sends the request <paramref name="build"/> makes afresh for each attempt, tried again
    /// while nothing answers or the server faults. The response, or the fault when none came.</summary>
    internal async Task<(HttpResponseMessage? Response, ConnectionFault Fault)> SendAsync(
        Func<HttpRequestMessage> build, string step, CancellationToken cancellationToken)
    {
        // Callers check IsConfigured first, so this only throws when that check is skipped.
        var client = Client ?? throw new InvalidOperationException("Supabase is not configured.");
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // One budget covers all attempts and the pauses between them; the caller's token also
        // cancels it.
        budget.CancelAfter(ContactAttempts.Budget);
        for (var attempt = 1; ; attempt++)
        {
            ConnectionFault fault;
            string reason;
            try
            {
                // The pause length comes from ContactAttempts per attempt number. If the budget
                // runs out during the pause, the cancellation is caught below as TimedOut.
                await Task.Delay(ContactAttempts.PauseBefore(attempt), budget.Token).ConfigureAwait(false);
                // Cleared so that a certificate from an earlier attempt is not read as this
                // attempt's.
                _presented = null;
                using var request = build();
                var response = await client.SendAsync(request, budget.Token).ConfigureAwait(false);
                // A 5xx is retried only while ShouldTryAgain allows; on the last attempt it is
                // returned to the caller as a response.
                if ((int)response.StatusCode >= 500 && ContactAttempts.ShouldTryAgain(attempt))
                {
                    AuthLog.LogServerFault(_logger);
                    response.Dispose();
                    continue;
                }

                if (attempt > 1)
                {
                    AuthLog.LogFirstAttemptReached(_logger, attempt);
                }

                return (response, ConnectionFault.None);
            }
            catch (HttpRequestException exception)
            {
                // HttpRequestError says which stage failed; ReadFault turns it into a fault.
                fault = ReadFault(exception);
                reason = exception.HttpRequestError.ToString();
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                fault = ConnectionFault.TimedOut;
                reason = "no answer in time";
            }

            // Gives up when the budget is spent or the attempts are used, returning no response
            // with the last fault.
            if (budget.IsCancellationRequested || !ContactAttempts.ShouldTryAgain(attempt))
            {
                AuthLog.LogSupabaseUnreachable(_logger, step, reason);
                return (null, fault);
            }

            // Otherwise the loop pauses and tries again.
            AuthLog.LogConnectionRetry(_logger, attempt, reason);
        }
    }

    public void Dispose() => Client?.Dispose();

    /// <summary>
    /// Uses CancellationToken.None so that one caller's cancellation cannot abort the shared
    /// warm-up; SendAsync reports connection failures and timeouts as a fault, and the outcome is
    /// discarded.
    /// </summary>
    private async Task WarmUpAsync()
    {
        if (Client is null)
        {
            return;
        }

        var (response, _) = await SendAsync(
            static () => new HttpRequestMessage(HttpMethod.Get, AccountEndpoints.HealthUrl),
            "the first contact", CancellationToken.None).ConfigureAwait(false);
        response?.Dispose();
    }

    private static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
    {
        var endPoint = context.DnsEndPoint;
        // A literal address skips DNS.
        IPAddress[] addresses = IPAddress.TryParse(endPoint.Host, out var literal)
            ? [literal]
            : await Dns.GetHostAddressesAsync(endPoint.Host, cancellationToken).ConfigureAwait(false);
        // ConnectionRacer disposes the stream of a losing attempt once that attempt finishes.
        return await ConnectionRacer.ConnectAsync<Stream>(
            addresses,
            async (address, token) =>
            {
                // NoDelay turns off Nagle's algorithm so small requests are sent at once.
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(address, endPoint.Port, token).ConfigureAwait(false);
                    // The stream owns the socket, so disposing the stream closes it.
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    // Failure or cancellation disposes the socket before the exception is
                    // rethrown.
                    socket.Dispose();
                    throw;
                }
            },
            ConnectionRacer.ConnectionStaggerDelay,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Keeps what the server presented and answers as the default check would.</summary>
    private bool Inspect(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors errors)
    {
        try
        {
            if (certificate is not null)
            {
                // The certificate is loaded again from its raw bytes and disposed here; only plain
                // values are kept.
                using var read = X509CertificateLoader.LoadCertificate(certificate.GetRawCertData());
                _presented = new TlsCertificate(
                    read.GetNameInfo(X509NameType.SimpleName, false),
                    read.GetNameInfo(X509NameType.SimpleName, true),
                    read.NotBefore.ToUniversalTime(),
                    read.NotAfter.ToUniversalTime(),
                    (errors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0,
                    (errors & SslPolicyErrors.RemoteCertificateChainErrors) == 0);
            }
        }
        catch (CryptographicException exception)
        {
            // An unreadable certificate leaves _presented as cleared, so the refusal is judged as
            // if none was presented.
            AuthLog.LogCertificateUnreadable(_logger, exception.GetType().Name);
        }

        // Accepts only when there are no policy errors, the same verdict the default check gives.
        return errors == SslPolicyErrors.None;
    }

    /// <summary>What kept a request from the service, in the words the church is shown.</summary>
    private ConnectionFault ReadFault(HttpRequestException exception)
    {
        var socket = FindSocketError(exception);
        switch (exception.HttpRequestError)
        {
            case HttpRequestError.NameResolutionError:
                return ConnectionFault.NameNotFound;
            case HttpRequestError.ProxyTunnelError:
                return ConnectionFault.ProxyRefused;
            case HttpRequestError.SecureConnectionError:
                var presented = _presented;
                // The verdict is judged from the presented certificate and the current time; a
                // null certificate means the connection was cut before one arrived.
                var verdict = TlsVerdict.Read(presented, _clock.UtcNow);
                if (presented is null)
                {
                    AuthLog.LogConnectionCutOff(_logger, verdict.ToString());
                }
                else
                {
                    AuthLog.LogUntrustedCertificate(_logger, presented.IssuedBy, presented.MatchesHost,
                        presented.IsTrusted, verdict.ToString());
                }

                return verdict;
        }

        // Other errors are judged by the innermost socket code: ConnectionRefused gives NoRoute,
        // and no socket exception at all gives Unknown.
        return socket switch
        {
            SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain => ConnectionFault.NameNotFound,
            SocketError.TimedOut => ConnectionFault.TimedOut,
            null => ConnectionFault.Unknown,
            _ => ConnectionFault.NoRoute,
        };
    }

    /// <summary>
    /// Walks the chain of inner exceptions and returns the first SocketException's code.
    /// </summary>
    private static SocketError? FindSocketError(Exception? exception)
    {
        for (; exception is not null; exception = exception.InnerException)
        {
            if (exception is SocketException socket)
            {
                return socket.SocketErrorCode;
            }
        }

        return null;
    }
}
