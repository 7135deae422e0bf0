using System.Security.Cryptography;

namespace Miletec.Core.Remote;

/// <summary>
///     The session behind the pairing key: the same ten digits keep working until the
///     tenth wrong guess or the end of their day, whichever comes first.
/// </summary>
/// <remarks>
///     It is a key and not a password: it buys one thing, the ability to pair, and
///     everything after that is the token it buys back. A ten-digit secret
///     cannot be the thing an attacker guesses *at*, so the service does not — it rotates
///     the key after ten misses. Persisting it would have
///     kept the same secret printed on a banner forever, so it lives for the process.
/// </remarks>
public sealed class RemoteAccess {
    /// <summary>How long a key keeps working — and how long a pairing lasts.</summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

    /// <summary>
    ///     Wrong guesses before the key is replaced, so the new one's ten digits cannot
    ///     be reached by walking through this one.
    /// </summary>
    public const int MaxAttempts = 10;

    /// <summary>How many devices may be in at once.</summary>
    public const int MaxDevices = 8;

    /// <summary>
    /// Base64 of 32 bytes is 44 characters, well inside the 128 that IsPaired refuses above.
    /// </summary>
    private const int TokenBytes = 32;
    private readonly Lock _guard = new();
    private readonly List<RemoteSession> _sessions = [];
    private DateTimeOffset _expiresAt;
    private int _failures;
    private string _key;

    /// <summary>Starts with a fresh key that lasts a day from <paramref name="now" />.</summary>
    public RemoteAccess(DateTimeOffset now) {
        _key = RemoteKey.Generate();
        // _expiresAt holds when the key was issued, not when it ends; every reader adds Lifetime.
        // A key made at 09:00 stops working at 09:00 the next day.
        _expiresAt = now;
    }

    /// <summary>Things that force a redraw — rotation, and a device arriving or leaving.</summary>
    public event EventHandler? Changed;

    /// <summary>A device arrived or left. The tray keeps a live count on it.</summary>
    /// <remarks>
    ///     Separate from <see cref="Changed" /> so that something that only shows the
    ///     count does not have to reload itself on every other change.
    /// </remarks>
    public event EventHandler? SessionsChanged;

    /// <summary>What the banner shows: ten digits, grouped to read aloud.</summary>
    public string DisplayKey {
        get {
            using var _ = _guard.EnterScope();
            return RemoteKey.Format(_key);
        }
    }

    /// <summary>When the current key loses its value. Re-read after a visit.</summary>
    public DateTimeOffset ExpiresAt {
        get {
            using var _ = _guard.EnterScope();
            return _expiresAt + Lifetime;
        }
    }

    /// <summary>How many are paired, for the tray menu.</summary>
    public int DeviceCount {
        get {
            using var _ = _guard.EnterScope();
            return _sessions.Count;
        }
    }

    /// <summary>
    ///     Rotates the key on its own once its day is up, and takes back every device the
    ///     old one bought. Returns whether it did.
    /// </summary>
    public bool Refresh(DateTimeOffset now) {
        bool rotate;
        using (_guard.EnterScope()) {
            // The boundary is inclusive: at exactly issue time plus 24 hours the key has already
            // rotated.
            rotate = now >= _expiresAt + Lifetime;

            if (rotate) Rotate(now, false);
        }

        // Events are raised after the lock is released, so handlers never run while holding it.
        if (rotate) OnRotated();
        return rotate;
    }

    /// <summary>Replaces the key now, and takes back every device the old one bought.</summary>
    public void Rotate(DateTimeOffset now) {
        using (_guard.EnterScope()) Rotate(now, false);
        OnRotated();
    }

    private void OnRotated() {
        SessionsChanged?.Invoke(this, EventArgs.Empty);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The token if the key was right, null if it was wrong.</summary>
    public string? Pair(string? typed, DateTimeOffset now) => TryPair(typed, now).Token;

    /// <summary>
    ///     Spends a key. On a right key it also takes a place and gives back the token
    ///     that is the device's from then on — or <see cref="PairOutcome.TooManyDevices" />
    ///     and no token if there are eight already. On a wrong one it counts against the
    ///     key, and on the tenth the key is replaced.
    /// </summary>
    public Pairing TryPair(string? typed, DateTimeOffset now) {
        // Runs first so an aged-out key is replaced before the comparison, and the old key typed
        // at that moment is refused.
        Refresh(now);

        string? issued = null;
        var spent = false;
        var full = false;

        using (_guard.EnterScope()) {
            var normalised = RemoteKey.Normalise(typed);

            if (normalised != null && RemoteKey.Matches(_key, normalised)) {
                // A right key clears the miss count, so only misses since the last right key or
                // rotation count towards ten.
                _failures = 0;
                // Lapsed sessions are dropped before counting, so they do not hold places among
                // the eight.
                _sessions.RemoveAll(s => now >= s.ExpiresAt);

                if (_sessions.Count >= MaxDevices)
                    full = true;
                else {
                    issued = Convert.ToBase64String(RandomNumberGenerator.GetBytes(TokenBytes));
                    // The session ends with the key, not a day after pairing. A device paired 23
                    // hours into a key's life gets one hour.
                    _sessions.Add(new RemoteSession(issued, now, _expiresAt + Lifetime));
                }
            } else if (++_failures >= MaxAttempts) {
                // Sessions survive this rotation; only the key and the miss count are replaced.
                Rotate(now, true);
                spent = true;
            }
        }

        // A right key refused for being full raises nothing, because neither the key nor the
        // sessions changed.
        if (issued != null || spent) Changed?.Invoke(this, EventArgs.Empty);
        if (issued != null) SessionsChanged?.Invoke(this, EventArgs.Empty);

        // full is only set on a right key, so Rejected covers wrong keys, including the tenth miss
        // that rotated the key.
        return issued == null
            ? new Pairing(full ? PairOutcome.TooManyDevices : PairOutcome.Rejected, null)
            : new Pairing(PairOutcome.Paired, issued);
    }

    /// <summary>Whether a device holds a token that is still in date.</summary>
    public bool IsPaired(string? token, DateTimeOffset now) {
        if (string.IsNullOrEmpty(token) || token.Length > 128) return false;

        // Refresh comes before the lookup, so a rotation by age clears every session before the
        // check and the old tokens come back false.
        Refresh(now);

        using var _ = _guard.EnterScope();
        _sessions.RemoveAll(s => now >= s.ExpiresAt);

        // Every token is compared in full, whether or not it is the one asked about — so
        // the time taken gives nothing away about which one matched.
        var recognised = false;

        foreach (var session in _sessions)
            recognised |= Same(session.Token, token);

        return recognised;
    }

    /// <summary>The tray's Disconnect: takes one device out.</summary>
    public void Revoke(string? token) {
        if (string.IsNullOrEmpty(token)) return;

        bool removed;
        using (_guard.EnterScope()) removed = _sessions.RemoveAll(s => Same(s.Token, token)) > 0;

        if (!removed) return;

        Changed?.Invoke(this, EventArgs.Empty);
        SessionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Takes every device back without replacing the key.</summary>
    public void RevokeAll() {
        bool removed;
        using (_guard.EnterScope()) {
            // Checked before clearing, so nothing is raised when no device was paired.
            removed = _sessions.Count > 0;
            _sessions.Clear();
        }

        if (!removed) return;

        Changed?.Invoke(this, EventArgs.Empty);
        SessionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <remarks>
    ///     A key that runs out or is replaced by hand takes every device with it; one
    ///     replaced after too many wrong guesses leaves the devices it bought in.
    /// </remarks>
    private void Rotate(DateTimeOffset now, bool byFailure) {
        // Callers hold _guard and raise Changed and SessionsChanged themselves once it is
        // released.
        _key = RemoteKey.Generate();
        _expiresAt = now;
        _failures = 0;

        if (!byFailure) _sessions.Clear();
    }

    /// <summary>
    /// Null becomes empty, which differs in length from any issued token, so FixedTimeEquals
    /// returns false.
    /// </summary>
    private static bool Same(string expected, string? actual)
        => CryptographicOperations.FixedTimeEquals(
            System.Text.Encoding.ASCII.GetBytes(expected),
            System.Text.Encoding.ASCII.GetBytes(actual ?? ""));
}
