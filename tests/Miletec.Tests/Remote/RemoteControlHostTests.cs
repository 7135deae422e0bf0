/*
 * Runs the remote-control host for real on loopback for each test and drives it the way a phone
 * would, through HTTP and a WebSocket. The host is started in InitializeAsync with a fake surface,
 * a clock that never moves and French as the UI language. One cookie container is shared by the
 * HttpClient and every ClientWebSocket, so whatever the POST /pair answer stores travels into the
 * socket handshake. For that reason PairAsync must come before ConnectAsync for a connection to
 * count as paired. Requests go out as JSON text frames, each answer comes back as one JSON
 * message, and the fake surface logs the calls that reached it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Miletec.Core.Abstractions;
using Miletec.Core.Localization;
using Miletec.Core.Primitives;
using Miletec.Core.Remote;
using Miletec.Infrastructure.Remote;
using Xunit;

namespace Miletec.Tests.Remote;

/// <summary>The remote-control host on loopback, with a surface the test provides.</summary>
public sealed class RemoteControlHostTests : IAsyncLifetime
{
    /// <summary>
    /// The same fake is handed to the extra hosts built in the port test, so its Calls list can
    /// collect entries from more than one host.
    /// </summary>
    private readonly FakeSurface _surface = new();
    private readonly RemoteControlHost _host;
    /// <summary>
    /// Holds the pairing state between the HTTP client and the sockets; each test gets a new
    /// instance, so no pairing leaks between tests.
    /// </summary>
    private readonly CookieContainer _cookies = new();
    private readonly HttpClient _http;

    public RemoteControlHostTests()
    {
        // The address callback always answers loopback, so the host binds locally; the last test
        // swaps in a failing callback to model having no network.
        _host = new RemoteControlHost(_surface, new FrenchLanguage(), new FixedClock(),
            NullLogger<RemoteControlHost>.Instance, () => Result<string>.Success("127.0.0.1"));
        _http = new HttpClient(new HttpClientHandler { CookieContainer = _cookies });
    }

    public async Task InitializeAsync()
    {
        Assert.True((await _host.StartAsync()).IsSuccess);
        // The URL is only known once the host has started, because a taken port makes it move to
        // another. ConnectAsync appends "socket" directly, so it relies on this URL ending in a
        // slash.
        _http.BaseAddress = new Uri(_host.Status.Url);
    }

    public async Task DisposeAsync()
    {
        // The host is stopped before the client is disposed, so a test's open sockets are closed
        // by the host and not left dangling.
        await _host.StopAsync();
        _http.Dispose();
    }

    [Fact]
    public async Task Serves_the_page_and_the_strings_in_the_ui_language()
    {
        using HttpResponseMessage page = await _http.GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        // Compares the whole header text, so the charset parameter must be present and spelled
        // exactly this way.
        Assert.Equal("text/html; charset=utf-8", page.Content.Headers.ContentType?.ToString());
        // The page links to the script, and the script must be served too, or the page would load
        // without its code.
        Assert.Contains("/app.js", await page.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await _http.GetAsync("/app.js")).StatusCode);

        using JsonDocument strings = JsonDocument.Parse(await _http.GetStringAsync("/strings.json"));
        // "fr" follows from FrenchLanguage.Current, not from the machine's culture.
        Assert.Equal("fr", strings.RootElement.GetProperty("lang").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync("/nothing-here")).StatusCode);
    }

    [Fact]
    public async Task A_wrong_key_is_refused_and_then_throttled()
    {
        using JsonDocument refused = await PairAsync("0000000000");
        Assert.False(refused.RootElement.GetProperty("ok").GetBoolean());
        Assert.Equal("wrongKey", refused.RootElement.GetProperty("hint").GetString());

        // The clock stands still, so the device's bucket never refills: its fourth try is turned away.
        await PairAsync("0000000000");
        await PairAsync("0000000000");
        using HttpResponseMessage throttled = await _http.PostAsJsonAsync("/pair", new { key = _host.Status.Key });
        Assert.Equal(HttpStatusCode.TooManyRequests, throttled.StatusCode);
        Assert.Contains("slowDown", await throttled.Content.ReadAsStringAsync());
        // Neither the refused tries nor the throttled one paired a device.
        Assert.Equal(0, _host.Status.DeviceCount);
    }

    [Fact]
    public async Task The_right_key_pairs_and_requests_reach_the_surface()
    {
        using ClientWebSocket phone = await PairedPhoneAsync();
        Assert.Equal(1, _host.Status.DeviceCount);

        using JsonDocument songs = await AskAsync(phone, """{"type":"search","query":"grace"}""");
        Assert.Equal("songs", songs.RootElement.GetProperty("type").GetString());
        Assert.Equal("Amazing Grace", songs.RootElement.GetProperty("songs")[0].GetProperty("title").GetString());
        Assert.Equal("grace", _surface.Calls[^1]);

        using JsonDocument shown = await AskAsync(phone, """{"type":"present","id":7,"number":2}""");
        Assert.Equal("present 7 2", _surface.Calls[^1]);
        Assert.Equal("song", shown.RootElement.GetProperty("kind").GetString());
        Assert.Equal(2, shown.RootElement.GetProperty("number").GetInt32());

        using JsonDocument stepped = await AskAsync(phone, """{"type":"step","do":"next"}""");
        Assert.Equal("step Next", _surface.Calls[^1]);
        Assert.Equal(3, stepped.RootElement.GetProperty("number").GetInt32());

        using JsonDocument unknown = await AskAsync(phone, """{"type":"step","sideways":true}""");
        Assert.Equal("notice", unknown.RootElement.GetProperty("type").GetString());
    }

    [Fact]
    public async Task A_view_change_is_pushed_to_the_paired_phone()
    {
        using ClientWebSocket phone = await PairedPhoneAsync();
        // Raising ViewChanged with no request pending makes the host push a "state" message on its
        // own.
        _surface.Raise();
        using JsonDocument pushed = await ReceiveAsync(phone);
        Assert.Equal("state", pushed.RootElement.GetProperty("type").GetString());
        Assert.True(pushed.RootElement.GetProperty("live").GetBoolean());
    }

    [Fact]
    public async Task A_new_key_drops_the_phone_and_its_pairing()
    {
        using ClientWebSocket phone = await PairedPhoneAsync();
        // A new key ends the live connection with PolicyViolation and forgets the device.
        _host.NewKey();

        WebSocketReceiveResult closed = await phone.ReceiveAsync(new byte[256], Timeout());
        Assert.Equal(WebSocketMessageType.Close, closed.MessageType);
        Assert.Equal(WebSocketCloseStatus.PolicyViolation, closed.CloseStatus);
        Assert.Equal(0, _host.Status.DeviceCount);

        using ClientWebSocket again = await ConnectAsync();
        Assert.Equal(WebSocketCloseStatus.PolicyViolation, (await again.ReceiveAsync(new byte[256], Timeout())).CloseStatus);
    }

    [Fact]
    public async Task A_taken_port_moves_to_the_next_and_no_network_does_not_start()
    {
        // The first host already holds the port, so this one must bind elsewhere, which the URL
        // comparison checks.
        RemoteControlHost second = new(_surface, new FrenchLanguage(), new FixedClock(),
            NullLogger<RemoteControlHost>.Instance, () => Result<string>.Success("127.0.0.1"));
        Assert.True((await second.StartAsync()).IsSuccess);
        Assert.NotEqual(_host.Status.Url, second.Status.Url);
        await second.StopAsync();
        Assert.False(second.Status.IsRunning);

        RemoteControlHost offline = new(_surface, new FrenchLanguage(), new FixedClock(),
            NullLogger<RemoteControlHost>.Instance, () => Result<string>.Failure(RemoteNetwork.NoNetwork));
        Result started = await offline.StartAsync();
        Assert.Equal(RemoteNetwork.NoNetwork, started.Error);
        Assert.Equal(RemoteNetwork.NoNetwork, offline.Status.Problem);
    }

    private async Task<JsonDocument> PairAsync(string key)
    {
        using HttpResponseMessage answer = await _http.PostAsJsonAsync("/pair", new { key });
        return JsonDocument.Parse(await answer.Content.ReadAsStringAsync());
    }

    private async Task<ClientWebSocket> PairedPhoneAsync()
    {
        using JsonDocument paired = await PairAsync(_host.Status.Key);
        Assert.True(paired.RootElement.GetProperty("ok").GetBoolean());
        return await ConnectAsync();
    }

    private async Task<ClientWebSocket> ConnectAsync()
    {
        ClientWebSocket phone = new();
        phone.Options.Cookies = _cookies;
        // Same host and port as the page, with the HTTP scheme swapped for the WebSocket one.
        await phone.ConnectAsync(new Uri(_host.Status.Url.Replace("http://", "ws://") + "socket"), Timeout());
        return phone;
    }

    private static async Task<JsonDocument> AskAsync(ClientWebSocket phone, string request)
    {
        await phone.SendAsync(Encoding.UTF8.GetBytes(request), WebSocketMessageType.Text, true, Timeout());
        return await ReceiveAsync(phone);
    }

    private static async Task<JsonDocument> ReceiveAsync(ClientWebSocket phone)
    {
        // A message may come in several frames; each read continues at offset length until
        // EndOfMessage, so the buffer holds the whole message.
        byte[] buffer = new byte[64 * 1024];
        int length = 0;
        WebSocketReceiveResult received;
        do
        {
            received = await phone.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), Timeout());
            length += received.Count;
        }
        while (!received.EndOfMessage);

        return JsonDocument.Parse(buffer.AsMemory(0, length));
    }

    /// <summary>
    /// Each call makes a new ten-second token, so a reply that never comes fails the test instead
    /// of hanging it.
    /// </summary>
    private static CancellationToken Timeout() => new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

    private sealed class FixedClock : IClock
    {
        /// <summary>
        /// Because this instant never changes, the pairing limiter gets no time to refill its
        /// allowance.
        /// </summary>
        public DateTimeOffset UtcNow { get; } = new(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);
    }

    private sealed class FrenchLanguage : IUiLanguageStore
    {
        /// <summary>
        /// The null-forgiving operator relies on "fr" being a language that UiLanguage knows.
        /// </summary>
        public UiLanguage Current => UiLanguage.Find("fr")!;

        public UiLanguage Chosen => Current;

        public Task<UiLanguage> LoadAsync(CancellationToken cancellationToken) => Task.FromResult(Current);

        /// <summary>
        /// The host is not expected to save a language in these tests, so a save attempt fails
        /// loudly.
        /// </summary>
        public Task<Result> SaveAsync(UiLanguage language, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    /// <summary>A song deck of five slides, recording what the host asked of it.</summary>
    internal sealed class FakeSurface : IRemoteControlSurface
    {
        /// <summary>
        /// Starts at 0. View reports Math.Max(_number, 1), so before any present the number is 1
        /// while the text reads "Slide 0".
        /// </summary>
        private int _number;

        public List<string> Calls { get; } = [];

        public event EventHandler? ViewChanged;

        public void Raise() => ViewChanged?.Invoke(this, EventArgs.Empty);

        public Task<RemoteView> ViewAsync(CancellationToken cancellationToken) => Task.FromResult(View());

        public Task<IReadOnlyList<RemoteSong>> SearchAsync(string text, CancellationToken cancellationToken)
        {
            Calls.Add(text);
            return Task.FromResult<IReadOnlyList<RemoteSong>>([new RemoteSong(7, "Amazing Grace")]);
        }

        public Task<RemoteView> PresentAsync(long songId, int slideNumber, CancellationToken cancellationToken)
        {
            Calls.Add($"present {songId} {slideNumber}");
            _number = slideNumber;
            return Task.FromResult(View());
        }

        public Task<RemoteView> StepAsync(RemoteStep step, CancellationToken cancellationToken)
        {
            Calls.Add($"step {step}");
            // Previous is not clamped; stepping back from 1 gives 0, and View still reports number
            // 1.
            _number += step == RemoteStep.Next ? 1 : -1;
            return Task.FromResult(View());
        }

        /// <summary>
        /// The members the tests do not use throw, so any unexpected call from the host makes the
        /// test fail.
        /// </summary>
        public Task<IReadOnlyList<RemotePlaylist>> PlaylistsAsync(CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<IReadOnlyList<RemoteSong>> PlaylistSongsAsync(long playlistId, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<RemoteView> SlideAsync(int number, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<IReadOnlyList<RemoteBook>> BooksAsync(CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<RemoteFind> FindAsync(string text, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<RemoteVerses> SearchVersesAsync(string text, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<RemoteChapter?> ChapterAsync(int book, int chapter, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<RemoteView> PresentVerseAsync(int book, int chapter, int verse, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// Five slides numbered 1 to 5, whatever _number holds; the kind is always Song.
        /// </summary>
        private RemoteView View() => new(RemoteLiveKind.Song, "Amazing Grace", Math.Max(_number, 1), 5, $"Slide {_number}",
            [.. Enumerable.Range(1, 5).Select(n => new RemoteSlide(n, $"Slide {n}"))]);
    }
}
