using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;

namespace Miletec.Infrastructure.Accounts;

/// <summary>
/// Persists the signed-in user's session to a DPAPI-CurrentUser-encrypted file so the
/// user stays signed in across app restarts. Miletec had no durable
/// session — every cold start sent the in-memory token store empty and went to <c>LoginWindow</c>.
/// Now we restore from this file on startup and rewrite it after each sign-in.
///
/// <para><b>DPAPI, not <c>PasswordVault</c>.</b> Same pattern as <see cref="WindowStateStore"/>:
/// <c>System.Security.Cryptography.ProtectedData.Protect(data,…,DataProtectionScope.CurrentUser)</c>
/// — no Shell / WinRT / COM dependency, fully
/// unit-testable, and identical app-level surface. Trade-off: the token is only decryptable by this
/// Windows user on this machine — fine for a desktop app's session persistence.</para>
///
/// <para><b>Atomic write.</b> Write to a sibling <c>.tmp</c> then <c>File.Move</c> over the real
/// path so a crash mid-write can never leave a truncated/corrupt session.</para>
///
/// <para><b>Expired-restore is NOT rejected here.</b> We persist <c>FurthestSeenUtc</c>. Whether a
/// restored session is still honoured is an epoch decision for the caller (<c>MinEpochUtil</c>),
/// NOT this store — user decision "recently expired should still wake". This store just gives the
/// caller the raw session + the timestamp.</para>
///
/// <para><b>Never throws to the caller.</b> Missing file / corrupt / unreadable / DPAPI failure all
/// degrade to <c>null</c> (signed-out) and a log line.</para>
/// </summary>
public sealed class DpapiSessionStore
{
    private readonly string _filePath;
    private readonly ILogger<DpapiSessionStore> _logger;
    private readonly IEntropyProvider _entropy;

    // DPAPI entropy now comes from an injected IEntropyProvider (prod:
    // SettingsEntropyProvider — a per-install value persisted next to this session file) instead
    // of a hardcoded constant, so the plaintext can't be decrypted by any ordinary
    // same-Windows-user process that merely derives the same key. Migration of plaintext-only
    // legacy sessions (the "degrade, don't throw" policy) is documented at LoadAsync.

    /// <summary>Production constructor: per-user persistent DPAPI entropy from
    /// <see cref="SettingsEntropyProvider"/>.</summary>
    public DpapiSessionStore(string filePath, ILogger<DpapiSessionStore> logger)
        : this(filePath, logger, new SettingsEntropyProvider()) { }

    /// <param name="filePath">Full path of the session file, e.g.
    /// <c>%AppData%\Selah\session.dpapi</c>.</param>
    /// <param name="logger">Logger for the never-throws degradation paths.</param>
    /// <param name="entropy">Production should pass the <c>SettingsEntropyProvider(filePath…)</c>
    /// directory-scoped instance instead of the zero-arg overload — on a fresh install the
    /// session file doesn't exist yet when this store is constructed at <c>App.ConfigureServices</c>
    /// time, so the provider's first-launch seed write would fail on the missing parent directory.
    /// <see cref="AccountService.SaveAsync"/> always writes the session file before any activity
    /// could call <see cref="ProtectedData"/> Protect/Unprotect on this provider's first use, so
    /// the directory is guaranteed to exist by then. Tests MAY instead inject a fixed stub (see
    /// the migration/tamper tests); that no longer reproduces the old hardcoded bytes,
    /// so those tests write a legacy file directly rather than relying on the old constant.</param>
    public DpapiSessionStore(string filePath, ILogger<DpapiSessionStore> logger, IEntropyProvider entropy)
    {
        _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _entropy = entropy ?? throw new ArgumentNullException(nameof(entropy));
    }

    /// <summary>
    /// Loads the persisted session, or returns <c>null</c> if there is none / it can't be read.
    /// The result's <c>FurthestSeenUtc</c> lets the caller's epoch gate decide if it's still valid.
    ///
    /// <para><b>Async.</b> Asynchronous the only way
    /// <c>IAccountService</c> (a frozen contract) allows: now that the DPAPI entropy itself
    /// reads a file (<see cref="SettingsEntropyProvider"/>), this method's synchronous <c>File.*</c>
    /// IO genuinely belongs on a thread-pool thread (the <c>BridgeHostedService.LoopAsync</c>
    /// pattern), which <see cref="AccountService.InitializeAsync"/> already awaits. Same
    /// never-throws tier-1 contract as before, just non-blocking.</para>
    ///
    /// <para><b>Migration note (approved policy: SILENT DEGRADE, no auto-upgrade).</b>
    /// Sessions written by earlier builds were encrypted with a now-retired hardcoded entropy
    /// constant. On the first launch after upgrade, those legacy blobs fail
    /// <see cref="System.Security.Cryptography.CryptographicException"/> inside
    /// <see cref="ProtectedData.Unprotect"/> and this method returns <c>null</c> — exactly like a
    /// truncated file already does today via the <c>catch</c> below. The inital-sync epoch gate
    /// treats that as "fresh sign-in needed" and routes the user to the login window; the first
    /// successful sign-in rewrites the file under the provider's persisted (per-install,
    /// unreadable-by-plaintext) entropy. Consequence: existing Miletec installs get exactly ONE
    /// forced re-login at upgrade time — no live install has a real premium session yet (the
    /// restore UX unproven), so this is the lowest-blast-radius choice. <c>DPAPISessionStoreTests</c>
    /// emits the legacy byte format inline to verify this degrade path and the
    /// new-entropy round-trip even under a different injected provider stub.</para>
    /// </summary>
    public async Task<StoredSession?> LoadAsync()
    {
        try
        {
            if (!File.Exists(_filePath)) return null;

            var encryptedBytes = await File.ReadAllBytesAsync(_filePath).ConfigureAwait(false);
            var plainBytes = ProtectedData.Unprotect(
                encryptedBytes,
                _entropy.GetEntropyBytes(),
                DataProtectionScope.CurrentUser);
            var json = Encoding.UTF8.GetString(plainBytes);

            // Source-generated context (native/publish.ps1 IL2026/IL3050 trim gate) — see
            // SessionStoreJsonContext.
            return JsonSerializer.Deserialize(json, SessionStoreJsonContext.Default.Stored);
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            // Corrupt / wrong key / unreadable → treat as signed-out. Never throw to the caller.
            _logger.LogWarning(ex, "Could not load persisted session from {Path}; treating as signed out", _filePath);
            return null;
        }
    }

    /// <summary>
    /// The mirror of <see cref="LoadAsync"/>: DPAPI Protect(plaintext, entropy) then a RawBytes
    /// write to the sibling <c>.tmp</c> + <c>File.Move</c>. IO and DPAPI failures never throw —
    /// whatever file was there is left untouched (a no-op rather than a crash).
    /// </summary>
    public async Task SaveAsync(StoredSession session)
    {
        // Input guard: callers (AccountService.SaveAsync) already guarantee a non-null session;
        // a null arg fails fast here instead of surfacing as an NRE inside the body below.
        ArgumentNullException.ThrowIfNull(session);

        var tmp = _filePath + ".tmp";
        try
        {
            // Source-generated context (native/publish.ps1 IL2026/IL3050 trim gate) — see
            // SessionStoreJsonContext.
            var json = JsonSerializer.Serialize(session, SessionStoreJsonContext.Default.Stored);
            var plainBytes = Encoding.UTF8.GetBytes(json);
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

            var encryptedBytes = ProtectedData.Protect(
                plainBytes,
                _entropy.GetEntropyBytes(),
                DataProtectionScope.CurrentUser);

            await File.WriteAllBytesAsync(tmp, encryptedBytes).ConfigureAwait(false);
            // File.Move overwrite: true replaces the destination atomically.
            File.Move(tmp, _filePath, overwrite: true);
        }
        catch (Exception ex)
        {
            // Never-throws per class contract. Best-effort cleanup of a leftover temp file.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
            _logger.LogWarning(ex, "Could not persist session to {Path}; continuing without a durable session", _filePath);
        }
    }

    /// <summary>
    /// Best-effort zeroize of <see cref="_filePath"/>'s contents
    /// before delete — defence-in-depth so the token pair can't be recovered from the
    /// file's disk blocks by a local Administrator (a threat class DPAPI
    /// <c>DataProtectionScope.CurrentUser</c> deliberately excludes; a documented residual). The
    /// target is ALREADY a DPAPI ciphertext blob this class wrote (see
    /// <see cref="SaveAsync"/>), so this type's own constraint (eat every exception, never
    /// throw) applies, and the charter's own note stands: "NTFS can retain old blocks — can't
    /// guarantee physical wipe". Zeroing the blob first reduces what a recovery scan finds;
    /// a successful recovery still needs the per-user DPAPI
    /// master key, which only the same Windows user can use.
    /// </summary>
    private void TryZeroizeFile(string path)
    {
        try
        {
            if (!File.Exists(path)) return;
            var length = new FileInfo(path).Length;
            if (length <= 0) return;
            File.WriteAllBytes(path, new byte[length]);
        }
        catch
        {
            // Best-effort per class contract — a locked/ACL-restricted file just leaves the
            // success path at its earlier state, which already requires Windows-user access.
        }
    }

    /// <summary>
    /// Clears the persisted session (used on sign-out and when the server's minEpoch no longer
    /// covers a restored session). Never throws — missing file is a silent no-op.
    /// </summary>
    public void Clear()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                // Zeroize the file's bytes BEFORE delete so the
                // token pair doesn't remain recoverable from NTFS's retained disk blocks.
                // Best-effort and
                // silent-resilient — see TryZeroizeFile. This is the "explicit clear
                // path (sign-out)" — Dispose-time blanking was deliberately NOT added (SignOut is
                // the app's explicit session-ending action; quit/crash don't clear a legitimately
                // remembered session).
                TryZeroizeFile(_filePath);
                File.Delete(_filePath);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not clear persisted session at {Path}", _filePath);
        }
    }

    /// <param name="FurthestSeenUtc">Watermark of the furthest-seen point; the epoch gate compares
    /// <c>FurthestSeenUtc &lt; minEpochUtc</c> to reject a captured old token replayed past a
    /// remote revoke. Defaults to <c>DateTimeOffset.MinValue</c> (back-compat for an older session
    /// file missing the field — i.e. "never seen before").</param>
    public sealed record StoredSession(
        string? UserId,
        string? Email,
        string? AccessToken,
        string? RefreshToken,
        DateTimeOffset AccessExpiresUtc,
        DateTimeOffset LastVerifiedUtc,
        DateTimeOffset FurthestSeenUtc = default);
}
