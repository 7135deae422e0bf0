using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Features.Shared.Accounts;
using Miletec.Infrastructure.Accounts;
using Miletec.Infrastructure.Storage;
using Miletec.Infrastructure.Time;
using Miletec.Infrastructure.Updates;

namespace Miletec.Tests.Accounts;

/// <summary>Sign-in, the device-slot claim, the offline grace, the church name and the release
/// feed, through the account classes as the program joins them, against stubs/supabase.</summary>
public sealed class AccountTests(SupabaseStandIn server) : IClassFixture<SupabaseStandIn>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder for device
    /// identity files, removed in Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("miletec-accounts-").FullName;
    private readonly SystemClock _clock = new();
    /// <summary>
    /// Tests seed Held before a restore, and read it afterwards to see whether the store was
    /// written or cleared.
    /// </summary>
    private readonly SessionMemory _store = new();

    [Fact]
    public async Task A_good_password_is_refused_at_the_device_slot_claim_with_the_other_computers()
    {
        var access = Access(server.Url);

        // The address carries spaces and capitals while the account is lowercase;
        // DeviceLimitReached rather than BadCredentials shows it matched anyway.
        var outcome = await access.SignInAsync(" Pastor@Grace.org ", SupabaseStandIn.Password);

        // The account already holds desk-1 and desk-2 and this machine is neither, so the claim is
        // refused; a session came back, yet nothing is stored.
        Assert.Equal(AuthError.DeviceLimitReached, outcome.Error);
        Assert.False(outcome.Succeeded);
        Assert.NotNull(outcome.Session);
        Assert.Contains(outcome.Devices, device => device is { Id: "desk-1", Label: "Church desktop", IsThisMachine: false });
        Assert.False(access.IsSignedIn);
        Assert.Null(_store.Held);
    }

    [Fact]
    public async Task A_wrong_password_gives_bad_credentials()
    {
        var outcome = await Access(server.Url).SignInAsync(SupabaseStandIn.Email, "not the password");

        Assert.Equal(AuthError.BadCredentials, outcome.Error);
        Assert.Null(outcome.Session);
    }

    [Fact]
    public async Task An_unconfigured_gateway_says_so()
    {
        // A session is seeded, with zero time since verification, so offline grace cannot explain
        // the result: without a URL, restore must still say NotConfigured.
        _store.Held = StoredSession(TimeSpan.Zero);
        var access = Access(url: null);

        Assert.Equal(AuthError.NotConfigured, (await access.SignInAsync(SupabaseStandIn.Email, SupabaseStandIn.Password)).Error);
        Assert.Equal(AuthError.NotConfigured, (await access.RestoreAsync()).Error);
        Assert.False((await Registry(null).GetNameAsync(_store.Held, CancellationToken.None)).IsSuccess);
    }

    [Fact]
    public async Task A_stored_session_is_refreshed_once_and_its_restore_still_meets_the_licence_check()
    {
        var gateway = Gateway(server.Url);
        var signedIn = (await gateway.SignInAsync(SupabaseStandIn.Email, SupabaseStandIn.Password)).Session!;

        var refreshed = await gateway.RefreshAsync(signedIn);
        var spent = await gateway.RefreshAsync(signedIn);

        Assert.True(refreshed.Succeeded);
        Assert.NotEqual(signedIn.RefreshToken, refreshed.Session!.RefreshToken);
        Assert.Equal(signedIn.UserId, refreshed.Session.UserId);
        Assert.Equal(AuthError.SessionRejected, spent.Error);

        _store.Held = refreshed.Session;
        var access = Access(server.Url);
        var restored = await access.RestoreAsync();
        // Restoring still claims a device slot and fails as sign-in does, and the failed restore
        // clears the store.
        Assert.Equal(AuthError.DeviceLimitReached, restored.Error);
        Assert.False(access.IsSignedIn);
        Assert.Null(_store.Held);
    }

    [Fact]
    public async Task A_stored_session_is_restored_offline_within_grace_signed_out_and_refused_past_grace()
    {
        var closed = ClosedLoopbackUrl();
        // The test expects 25 days to fall within SessionGrace.Period yet near enough its end to
        // raise GraceWarning.
        _store.Held = StoredSession(TimeSpan.FromDays(25));
        var access = Access(closed);

        var within = await access.RestoreAsync();

        Assert.True(within.Succeeded);
        Assert.True(access.IsSignedIn);
        Assert.Equal(AccountNoticeKind.GraceWarning, access.Notice!.Kind);

        var changed = 0;
        access.Changed += (_, _) => changed++;
        await access.SignOutAsync();
        Assert.False(access.IsSignedIn);
        Assert.Null(_store.Held);
        Assert.Equal(1, changed);

        // One hour past the grace period. The refused restore leaves the stored session in place.
        _store.Held = StoredSession(SessionGrace.Period + TimeSpan.FromHours(1));
        var past = await Access(closed).RestoreAsync();

        Assert.Equal(AuthError.GraceExpired, past.Error);
        Assert.NotNull(_store.Held);
    }

    [Fact]
    public async Task The_church_name_and_the_current_release_are_read_with_a_session_token()
    {
        var session = (await Gateway(server.Url).SignInAsync(SupabaseStandIn.Email, SupabaseStandIn.Password)).Session!;
        var http = Http(server.Url);

        var name = await new SupabaseChurchRegistry(http, NullLogger<SupabaseChurchRegistry>.Instance)
            .GetNameAsync(session, CancellationToken.None);
        var release = await new SupabaseReleases(http, NullLogger<SupabaseReleases>.Instance)
            .GetCurrentAsync(session, CancellationToken.None);
        var refused = await Registry(server.Url).GetNameAsync(session with { AccessToken = "forged" }, CancellationToken.None);
        var offline = await Registry(ClosedLoopbackUrl()).GetNameAsync(session, CancellationToken.None);

        Assert.Equal("Grace Chapel", name.Value);
        Assert.Equal("2.0.0", release.Value!.Version);
        Assert.Equal(SupabaseStandIn.DownloadUrl, release.Value.DownloadUrl);
        // A refusal or no connection is "not reached", not an answer Miletec can't read.
        Assert.Equal(("church_registry.unreachable", "church_registry.unreachable"), (refused.Error.Code, offline.Error.Code));
    }

    [Fact]
    public async Task A_device_slot_is_released_once()
    {
        var gateway = Gateway(server.Url);
        var session = (await gateway.SignInAsync(SupabaseStandIn.Email, SupabaseStandIn.Password)).Session!;

        // desk-2 belongs to this account; the first release succeeds and the second finds nothing
        // left to release.
        Assert.True(await gateway.ReleaseAsync(session, "desk-2"));
        Assert.False(await gateway.ReleaseAsync(session, "desk-2"));
    }

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private AccountAccess Access(string? url)
    {
        var identity = Identity();
        return new AccountAccess(Gateway(url, identity), _store, identity, _clock, NullLogger<AccountAccess>.Instance);
    }

    private SupabaseGateway Gateway(string? url, MachineDeviceIdentity? identity = null)
        => new(Http(url), identity ?? Identity(), _clock, NullLogger<SupabaseGateway>.Instance);

    private SupabaseChurchRegistry Registry(string? url) => new(Http(url), NullLogger<SupabaseChurchRegistry>.Instance);

    private SupabaseHttp Http(string? url)
        => new(new SupabaseOptions { Url = url, AnonKey = SupabaseStandIn.AnonKey }, _clock, NullLogger<SupabaseHttp>.Instance);

    /// <summary>
    /// The machine GUID is fixed, so the identity depends only on this test's folder.
    /// </summary>
    private MachineDeviceIdentity Identity() => new(new AppPaths(_folder), () => "test-machine-guid");

    private AccountSession StoredSession(TimeSpan verifiedAgo)
    {
        var now = _clock.UtcNow;
        // Both trailing times lie verifiedAgo before now: FromDays(25) puts them 25 days back.
        return new AccountSession("user-1", SupabaseStandIn.Email, "old-access", "old-refresh", now.AddMinutes(-5), now - verifiedAgo, now - verifiedAgo);
    }

    /// <summary>A loopback address nothing listens at: the service unreachable.</summary>
    private static string ClosedLoopbackUrl()
    {
        // Port 0 has the OS choose a free port; stopping releases it, so nothing listens there
        // unless another process takes it first.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    /// <summary>The DPAPI store's place: DPAPI is Windows-only.</summary>
    private sealed class SessionMemory : ISessionStore
    {
        public AccountSession? Held { get; set; }

        public AccountSession? Read() => Held;

        public bool Write(AccountSession session)
        {
            Held = session;
            return true;
        }

        public bool Clear()
        {
            Held = null;
            return true;
        }
    }
}
