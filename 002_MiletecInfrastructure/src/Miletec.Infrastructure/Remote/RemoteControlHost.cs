/*
 * Runs an embedded Kestrel server that gives phones on the local network a page, a pairing
 * endpoint and a WebSocket, and relays each socket request to IRemoteControlSurface. StartAsync
 * and StopAsync are serialized by one semaphore. Starting chooses an address, tries successive
 * ports, then subscribes to the surface's ViewChanged so every connected phone is pushed the new
 * state. Every HTTP request passes through ServeAsync, which refuses non-local peers and
 * dispatches to the relay, pairing or embedded assets. RemoteAccess holds the key and sessions;
 * when its sessions change, phones that are no longer paired are closed.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Localization;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;

namespace Miletec.Infrastructure.Remote;

/// <summary>
/// The remote control's web server: serves the phone page on the church's network, pairs a phone with the key
/// shown in Settings, and then carries each of the phone's requests to <see cref="IRemoteControlSurface"/> over
/// one socket per phone, pushing what is live to every paired phone whenever it changes.
/// </summary>
/// <remarks>
/// Listens on the private-network address <see cref="NetworkAdapters.ChooseAdapter"/> picks, on
/// <see cref="RemoteAddress.PreferredPort"/> or the next free of <see cref="RemoteAddress.PortAttempts"/>, and
/// answers only peers on the local network. The pairing token is a cookie, so the page never handles it.
/// </remarks>
public sealed class RemoteControlHost : IRemoteControlHost
{
    private const string PairPath = "/pair";
    private const string SocketPath = "/socket";
    private const string TokenCookie = "miletec-remote";
    /// <summary>
    /// A socket message that grows past this many bytes makes the phone close with MessageTooBig.
    /// </summary>
    private const int MaxRequestBytes = 16 * 1024;

    /// <summary>Every port the remote control may use is taken.</summary>
    internal static readonly Error NoPort = new("remote.no_port", "Every port the remote control may use is taken.");

    private readonly IRemoteControlSurface _surface;
    private readonly IUiLanguageStore _languages;
    private readonly IClock _clock;
    private readonly ILogger<RemoteControlHost> _logger;
    private readonly Func<Result<string>> _chooseAddress;
    private readonly RemoteAccess _access;
    private readonly PairingThrottle _throttle = new();
    private readonly RefusalTally _refusals = new();
    private readonly ConnectionLimit _connections = new();
    /// <summary>
    /// Used as a concurrent set of open phones, values unused; broadcasts and StopAsync enumerate
    /// its keys.
    /// </summary>
    private readonly ConcurrentDictionary<Phone, byte> _phones = new();
    /// <summary>
    /// Lets only one StartAsync or StopAsync run at a time, so the server and its token source are
    /// never half set up while the other runs.
    /// </summary>
    private readonly SemaphoreSlim _switch = new(1, 1);
    private WebApplication? _server;
    /// <summary>
    /// Linked into every Phone; cancelling it ends each phone's pending receive and send.
    /// </summary>
    private CancellationTokenSource? _stopping;
    private string _url = string.Empty;
    /// <summary>
    /// The listening address, so a request arriving from that address itself passes the peer check
    /// in ServeAsync.
    /// </summary>
    private string _address = string.Empty;
    /// <summary>
    /// The last start's error, reported by Status while the server is stopped.
    /// </summary>
    private Error _problem = Error.None;

    /// <summary>A host that listens on the address the machine's private network gives it.</summary>
    public RemoteControlHost(
        IRemoteControlSurface surface,
        IUiLanguageStore languages,
        IClock clock,
        ILogger<RemoteControlHost> logger)
        : this(surface, languages, clock, logger, NetworkAdapters.ChooseAdapter)
    {
    }

    /// <summary>A host that listens on the address <paramref name="chooseAddress"/> gives it.</summary>
    internal RemoteControlHost(
        IRemoteControlSurface surface,
        IUiLanguageStore languages,
        IClock clock,
        ILogger<RemoteControlHost> logger,
        Func<Result<string>> chooseAddress)
    {
        _surface = surface ?? throw new ArgumentNullException(nameof(surface));
        _languages = languages ?? throw new ArgumentNullException(nameof(languages));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _chooseAddress = chooseAddress ?? throw new ArgumentNullException(nameof(chooseAddress));
        _access = new RemoteAccess(_clock.UtcNow);
        // Revoking or expiring sessions closes the sockets of phones that lost their pairing;
        // access changes are re-raised as this host's Changed.
        _access.SessionsChanged += (_, _) => DropUnpaired();
        _access.Changed += (_, _) => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <inheritdoc />
    public event EventHandler? Changed;

    /// <inheritdoc />
    public RemoteStatus Status
    {
        get
        {
            if (_server is null)
            {
                // While stopped, Status carries the last start's problem when there is one.
                return _problem.IsError
                    ? RemoteStatus.Stopped with { Problem = _problem }
                    : RemoteStatus.Stopped;
            }

            // Refreshing first lets an expired key or session be reflected in the key, expiry and
            // device count reported.
            _access.Refresh(_clock.UtcNow);
            return new RemoteStatus(true, _url, _access.DisplayKey, _access.ExpiresAt, _access.DeviceCount, Error.None);
        }
    }

    /// <inheritdoc />
    public async Task<Result> StartAsync(CancellationToken cancellationToken = default)
    {
        await _switch.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A second start while running is a success and changes nothing.
            if (_server is not null)
            {
                return Result.Success();
            }

            Result started = await ListenAsync(cancellationToken).ConfigureAwait(false);
            _problem = started.Error;
            if (started.IsFailure)
            {
                RemoteHostLog.NotStarted(_logger, started.Error.Code);
            }
            else
            {
                // Subscribed only once listening works; StopAsync removes the handler before
                // tearing down.
                _surface.ViewChanged += OnViewChanged;
                RemoteHostLog.Started(_logger, _url);
            }

            // Raised on failure too, so the UI can show the problem Status now reports.
            Changed?.Invoke(this, EventArgs.Empty);
            return started;
        }
        finally
        {
            _switch.Release();
        }
    }

    /// <inheritdoc />
    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _switch.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_server is not { } server)
            {
                return;
            }

            _surface.ViewChanged -= OnViewChanged;
            // Phones are closed before the stop token is cancelled; LetGoAsync waits on a token
            // linked to it, so cancelling first would skip the close frames.
            await Task.WhenAll(_phones.Keys.Select(phone => phone.LetGoAsync(WebSocketCloseStatus.EndpointUnavailable)))
                .ConfigureAwait(false);
            _stopping?.Cancel();
            // The server is stopped and disposed before the fields are cleared, so Status reports
            // running until teardown is done.
            await server.StopAsync(cancellationToken).ConfigureAwait(false);
            await server.DisposeAsync().ConfigureAwait(false);
            _stopping?.Dispose();
            _stopping = null;
            _server = null;
            _url = string.Empty;
            RemoteHostLog.Stopped(_logger);
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _switch.Release();
        }
    }

    /// <inheritdoc />
    public void NewKey() => _access.Rotate(_clock.UtcNow);

    private async Task<Result> ListenAsync(CancellationToken cancellationToken)
    {
        Result<string> chosen = _chooseAddress();
        if (chosen.IsFailure)
        {
            // With no address there is nothing to try; no port is attempted.
            return Result.Failure(chosen.Error);
        }

        IPAddress address = IPAddress.Parse(chosen.Value);
        // Tries PreferredPort, then each next port up to PortAttempts tries in all; each try
        // builds a fresh server because a failed one is disposed.
        for (int attempt = 0; attempt < RemoteAddress.PortAttempts; attempt++)
        {
            int port = RemoteAddress.PreferredPort + attempt;
            WebApplication server = Build(address, port);
            try
            {
                await server.StartAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (IOException)
            {
                // Taken by something else: the next port along.
                await server.DisposeAsync().ConfigureAwait(false);
                // A port already in use surfaces as IOException from StartAsync.
                continue;
            }

            _server = server;
            // A fresh token source for each run, since StopAsync disposes the previous one.
            _stopping = new CancellationTokenSource();
            _address = chosen.Value;
            _url = RemoteAddress.Url(chosen.Value, port);
            return Result.Success();
        }

        return Result.Failure(NoPort);
    }

    private WebApplication Build(IPAddress address, int port)
    {
        // The empty builder and UseKestrelCore give a bare Kestrel with no configuration sources,
        // and it listens only on the chosen address and port.
        WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(options => options.Listen(address, port));
        WebApplication server = builder.Build();
        server.UseWebSockets();
        // No routing middleware: every request reaches ServeAsync, which does its own dispatch.
        server.Run(ServeAsync);
        return server;
    }

    private async Task ServeAsync(HttpContext context)
    {
        string peer = PeerOf(context);
        // The peer check comes before any path handling, so a non-local peer gets 403 from every
        // endpoint.
        if (!RemoteAddress.IsLocalNetwork(peer) && peer != _address)
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }

        string path = context.Request.Path.Value ?? "/";
        // Only a WebSocket upgrade is relayed; a plain request to the socket path falls through to
        // the asset lookup.
        if (path == SocketPath && context.WebSockets.IsWebSocketRequest)
        {
            await RelayAsync(context).ConfigureAwait(false);
            return;
        }

        if (path == PairPath && HttpMethods.IsPost(context.Request.Method))
        {
            await PairAsync(context, peer).ConfigureAwait(false);
            return;
        }

        // The strings file is chosen by the current UI language on every request, so a language
        // change shows at the phone's next load.
        EmbeddedAssets.EmbeddedAsset? asset = path == EmbeddedAssets.StringsJsonPath
            ? EmbeddedAssets.ForLanguage(_languages.Current)
            : EmbeddedAssets.FindAsset(path);
        // A known asset requested with any method other than GET is answered 404, like an unknown
        // path.
        if (asset is not { } found || !HttpMethods.IsGet(context.Request.Method))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        context.Response.ContentType = found.ContentType;
        // no-cache makes the phone revalidate assets instead of using a stored copy.
        context.Response.Headers.CacheControl = "no-cache";
        await context.Response.Body.WriteAsync(found.Content, context.RequestAborted).ConfigureAwait(false);
    }

    private async Task PairAsync(HttpContext context, string peer)
    {
        long now = _clock.UtcNow.ToUnixTimeMilliseconds();
        // The throttle is keyed by peer address and times in Unix milliseconds.
        if (!_throttle.TryTake(peer, now))
        {
            // Refusals are tallied and logged only when the tally says so, with the count it
            // reports, not once per refusal.
            if (_refusals.Count(now, out int refused))
            {
                RemoteHostLog.Throttled(_logger, refused);
            }

            await AnswerAsync(context, StatusCodes.Status429TooManyRequests, new Notice("notice", "slowDown"), RemoteJsonContext.Default.Notice)
                .ConfigureAwait(false);
            return;
        }

        PairRequest? request;
        try
        {
            request = await JsonSerializer.DeserializeAsync(context.Request.Body, RemoteJsonContext.Default.PairRequest, context.RequestAborted)
                .ConfigureAwait(false);
        }
        catch (JsonException)
        {
            request = null;
        }

        // Malformed JSON and a body of JSON null both end here with 400.
        if (request is null)
        {
            await AnswerAsync(context, StatusCodes.Status400BadRequest, new Notice("notice", "badRequest"), RemoteJsonContext.Default.Notice)
                .ConfigureAwait(false);
            return;
        }

        Pairing pairing = _access.TryPair(request.Key, _clock.UtcNow);
        // Any outcome other than Paired or TooManyDevices is reported to the phone as a wrong key.
        string hint = pairing.Outcome switch
        {
            PairOutcome.Paired => string.Empty,
            PairOutcome.TooManyDevices => "full",
            _ => "wrongKey",
        };
        if (pairing.Token is { } token)
        {
            RemoteHostLog.Paired(_logger, peer);
            // HttpOnly keeps page script from reading the token, SameSite Strict keeps other sites
            // from sending it, and MaxAge matches RemoteAccess.Lifetime.
            context.Response.Cookies.Append(TokenCookie, token, new CookieOptions
            {
                HttpOnly = true,
                SameSite = SameSiteMode.Strict,
                MaxAge = RemoteAccess.Lifetime,
            });
        }
        else if (pairing.Outcome == PairOutcome.Rejected)
        {
            RemoteHostLog.WrongKey(_logger, peer);
        }

        // A pairing attempt that was read is always answered 200; success and the reason for
        // refusal travel in the body.
        await AnswerAsync(context, StatusCodes.Status200OK, new PairResponse("pair", pairing.Token is not null, hint), RemoteJsonContext.Default.PairResponse)
            .ConfigureAwait(false);
    }

    private static async Task AnswerAsync<T>(HttpContext context, int status, T message, JsonTypeInfo<T> type)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        await JsonSerializer.SerializeAsync(context.Response.Body, message, type, context.RequestAborted).ConfigureAwait(false);
    }

    private async Task RelayAsync(HttpContext context)
    {
        // The socket is accepted even without a valid token, so it can be closed with a status the
        // page can see instead of a failed upgrade.
        string? token = context.Request.Cookies[TokenCookie];
        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);
        if (token is null || !_access.IsPaired(token, _clock.UtcNow))
        {
            await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "not paired", context.RequestAborted).ConfigureAwait(false);
            return;
        }

        // Caps open sockets per token; Exit in the finally below is reached only after this entry
        // succeeded.
        if (!_connections.TryEnter(token))
        {
            await socket.CloseAsync(WebSocketCloseStatus.EndpointUnavailable, "too many", context.RequestAborted).ConfigureAwait(false);
            return;
        }

        using Phone phone = new(socket, token, _stopping?.Token ?? CancellationToken.None, context.RequestAborted);
        // Registered so broadcasts and StopAsync reach it; its token combines the host's stop
        // token with this request's abort.
        _phones.TryAdd(phone, 0);
        try
        {
            byte[]? request;
            // Null ends the loop when the phone closes or sends an oversized message.
            while ((request = await phone.ReceiveAsync().ConfigureAwait(false)) is not null)
            {
                // The session is rechecked on each request; after letting go, the loop keeps
                // reading to take the phone's close frame, or the five-second cutoff ends it.
                if (!_access.IsPaired(token, _clock.UtcNow))
                {
                    await phone.LetGoAsync(WebSocketCloseStatus.PolicyViolation).ConfigureAwait(false);
                    continue;
                }

                // Answers are built with the phone's token, so stopping the host or the phone
                // dropping cancels the surface call.
                await phone.SendAsync(await AnswerAsync(request, phone.Token).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // The host stopped, or a phone that was let go never answered.
        }
        catch (WebSocketException error)
        {
            RemoteHostLog.RelayFailed(_logger, error);
        }
        finally
        {
            // Always runs, so a finished phone stops receiving broadcasts and frees its connection
            // slot.
            _phones.TryRemove(phone, out _);
            _connections.Exit(token);
        }
    }

    /// <summary>Carries one request to the surface and puts its answer into a message.</summary>
    private async Task<byte[]> AnswerAsync(byte[] json, CancellationToken cancellationToken)
    {
        // Unreadable JSON leaves request null and falls to the default badRequest notice.
        RemoteRequest? request;
        try
        {
            request = JsonSerializer.Deserialize(json, RemoteJsonContext.Default.RemoteRequest);
        }
        catch (JsonException)
        {
            request = null;
        }

        RemoteJsonContext wire = RemoteJsonContext.Default;
        // A request with no query searches for the empty string.
        string query = request?.Query ?? string.Empty;
        switch (request)
        {
            case { Type: "state" }:
                return State(await _surface.ViewAsync(cancellationToken).ConfigureAwait(false));
            case { Type: "search" }:
                IReadOnlyList<RemoteSong> songs = await _surface.SearchAsync(query, cancellationToken).ConfigureAwait(false);
                return JsonSerializer.SerializeToUtf8Bytes(new SongsMessage("songs", query, songs), wire.SongsMessage);
            case { Type: "playlists" }:
                IReadOnlyList<RemotePlaylist> lists = await _surface.PlaylistsAsync(cancellationToken).ConfigureAwait(false);
                return JsonSerializer.SerializeToUtf8Bytes(new PlaylistsMessage("playlists", lists), wire.PlaylistsMessage);
            // Property patterns need the fields present: a playlist request without Id matches no
            // case and gets badRequest.
            case { Type: "playlist", Id: long list }:
                IReadOnlyList<RemoteSong> listed = await _surface.PlaylistSongsAsync(list, cancellationToken).ConfigureAwait(false);
                return JsonSerializer.SerializeToUtf8Bytes(new PlaylistMessage("playlist", list, listed), wire.PlaylistMessage);
            case { Type: "present", Id: long song }:
                // With no Number, presenting a song starts at 1; for example type "present" with
                // id 7 and no number shows item 1 of song 7.
                return State(await _surface.PresentAsync(song, request.Number ?? 1, cancellationToken).ConfigureAwait(false));
            // Only next and previous match; for example do "skip" falls to badRequest.
            case { Type: "step", Do: "next" or "previous" }:
                RemoteStep step = request.Do == "next" ? RemoteStep.Next : RemoteStep.Previous;
                return State(await _surface.StepAsync(step, cancellationToken).ConfigureAwait(false));
            case { Type: "slide", Number: int slide }:
                return State(await _surface.SlideAsync(slide, cancellationToken).ConfigureAwait(false));
            case { Type: "books" }:
                IReadOnlyList<RemoteBook> books = await _surface.BooksAsync(cancellationToken).ConfigureAwait(false);
                return JsonSerializer.SerializeToUtf8Bytes(new BooksMessage("books", books), wire.BooksMessage);
            case { Type: "find" }:
                RemoteFind find = await _surface.FindAsync(query, cancellationToken).ConfigureAwait(false);
                // The third field is true only when the lookup succeeded and gave a verse above
                // zero.
                VerseQuery answer = new("find", query, find.Ok && find.Verse > 0, find.Ok, find.Hint, find.Book, find.Chapter, find.Verse);
                return JsonSerializer.SerializeToUtf8Bytes(answer, wire.VerseQuery);
            case { Type: "verses" }:
                RemoteVerses verses = await _surface.SearchVersesAsync(query, cancellationToken).ConfigureAwait(false);
                return JsonSerializer.SerializeToUtf8Bytes(new VersesMessage("verses", query, verses.Total, verses.Hits), wire.VersesMessage);
            case { Type: "chapter", Book: int book, Chapter: int chapter }:
                RemoteChapter? read = await _surface.ChapterAsync(book, chapter, cancellationToken).ConfigureAwait(false);
                // A chapter the surface can't find is answered with a chapterMissing notice, not
                // an error.
                return read is null
                    ? JsonSerializer.SerializeToUtf8Bytes(new Notice("notice", "chapterMissing"), wire.Notice)
                    : JsonSerializer.SerializeToUtf8Bytes(new ChapterMessage("chapter", read.Book, read.BookName, read.Number, read.Verses), wire.ChapterMessage);
            case { Type: "verse", Book: int inBook, Chapter: int ofChapter, Verse: int verse }:
                return State(await _surface.PresentVerseAsync(inBook, ofChapter, verse, cancellationToken).ConfigureAwait(false));
            default:
                return JsonSerializer.SerializeToUtf8Bytes(new Notice("notice", "badRequest"), wire.Notice);
        }
    }

    /// <summary>
    /// Kind is sent as its enum name in lower case.
    /// </summary>
    private static byte[] State(RemoteView view) => JsonSerializer.SerializeToUtf8Bytes(
        new StateMessage("state", view.IsLive, view.Kind.ToString().ToLowerInvariant(), view.SourceTitle, view.Number, view.Count, view.Text, view.Slides),
        RemoteJsonContext.Default.StateMessage);

    /// <summary>
    /// The whole body is wrapped in a catch because exceptions must not escape an async void
    /// handler; one state message is built and the same bytes go to every phone.
    /// </summary>
    private async void OnViewChanged(object? sender, EventArgs e)
    {
        try
        {
            byte[] state = State(await _surface.ViewAsync(CancellationToken.None).ConfigureAwait(false));
            await Task.WhenAll(_phones.Keys.Select(phone => phone.SendAsync(state))).ConfigureAwait(false);
        }
        catch (Exception error)
        {
            RemoteHostLog.PushFailed(_logger, error);
        }
    }

    /// <summary>Lets go of every phone whose pairing the key took back.</summary>
    private void DropUnpaired()
    {
        DateTimeOffset now = _clock.UtcNow;
        // Copied to an array first so closing phones doesn't run while the dictionary is being
        // enumerated.
        Phone[] gone = [.. _phones.Keys.Where(phone => !_access.IsPaired(phone.Pairing, now))];
        if (gone.Length == 0)
        {
            return;
        }

        RemoteHostLog.Dropped(_logger, gone.Length);
        foreach (Phone phone in gone)
        {
            // Not awaited: each close runs on its own, and LetGoAsync swallows the errors a
            // departed phone causes.
            _ = phone.LetGoAsync(WebSocketCloseStatus.PolicyViolation);
        }
    }

    private static string PeerOf(HttpContext context)
    {
        IPAddress? remote = context.Connection.RemoteIpAddress;
        return remote is null ? string.Empty
            : remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4().ToString() : remote.ToString();
    }

    /// <summary>One paired phone's socket: one send at a time, and a way to close it from outside.</summary>
    private sealed class Phone(WebSocket socket, string pairing, CancellationToken stopping, CancellationToken aborted)
        : IDisposable
    {
        /// <summary>
        /// Keeps sends and the close frame one at a time, as a WebSocket allows only one
        /// outstanding send.
        /// </summary>
        private readonly SemaphoreSlim _sending = new(1, 1);
        /// <summary>
        /// Cancelled by host stop, request abort, or five seconds after LetGoAsync closes the
        /// phone's side.
        /// </summary>
        private readonly CancellationTokenSource _done = CancellationTokenSource.CreateLinkedTokenSource(stopping, aborted);

        public string Pairing { get; } = pairing;

        public CancellationToken Token => _done.Token;

        /// <summary>The next whole text message, or null once the phone has closed.</summary>
        public async Task<byte[]?> ReceiveAsync()
        {
            // Grows as fragments arrive; each receive asks for at least 4096 free bytes.
            ArrayBufferWriter<byte> message = new();
            while (true)
            {
                ValueWebSocketReceiveResult received = await socket.ReceiveAsync(message.GetMemory(4096), _done.Token).ConfigureAwait(false);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    // When the phone started the close, the reply completes the handshake; when
                    // this side started it, the socket is already past this state.
                    if (socket.State == WebSocketState.CloseReceived)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, _done.Token).ConfigureAwait(false);
                    }

                    return null;
                }

                message.Advance(received.Count);
                // Checked after each fragment: if every receive fills 4096 bytes, a 20 KiB message
                // is refused after the fifth, at 20480 bytes.
                if (message.WrittenCount > MaxRequestBytes)
                {
                    await LetGoAsync(WebSocketCloseStatus.MessageTooBig).ConfigureAwait(false);
                    return null;
                }

                if (received.EndOfMessage)
                {
                    return message.WrittenSpan.ToArray();
                }
            }
        }

        public async Task SendAsync(byte[] message)
        {
            await _sending.WaitAsync(_done.Token).ConfigureAwait(false);
            try
            {
                // Sends to a socket that is closing or closed are skipped quietly, such as
                // broadcasts after LetGoAsync.
                if (socket.State == WebSocketState.Open)
                {
                    await socket.SendAsync(message, WebSocketMessageType.Text, true, _done.Token).ConfigureAwait(false);
                }
            }
            finally
            {
                _sending.Release();
            }
        }

        /// <summary>Closes the phone's side with a reason; one that does not answer is cut off shortly after.</summary>
        public async Task LetGoAsync(WebSocketCloseStatus reason)
        {
            try
            {
                // Waiting for the send lock keeps the close frame from overlapping a send in
                // progress.
                await _sending.WaitAsync(_done.Token).ConfigureAwait(false);
                try
                {
                    if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                    {
                        await socket.CloseOutputAsync(reason, null, _done.Token).ConfigureAwait(false);
                    }
                }
                finally
                {
                    _sending.Release();
                }

                // Gives the phone five seconds to answer the close; then the token cancels and the
                // pending receive ends in OperationCanceledException, which RelayAsync catches.
                _done.CancelAfter(TimeSpan.FromSeconds(5));
            }
            catch (Exception error) when (error is WebSocketException or OperationCanceledException or ObjectDisposedException)
            {
                // Gone already.
            }
        }

        public void Dispose()
        {
            // Disposing the token source and lock ends the phone; RelayAsync's using does this
            // after the relay loop finishes.
            _done.Dispose();
            _sending.Dispose();
        }
    }
}
