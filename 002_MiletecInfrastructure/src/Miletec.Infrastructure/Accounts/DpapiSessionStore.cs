using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;

namespace Miletec.Infrastructure.Accounts;

/// <summary>File-backed session store with DPAPI protection</summary>
public sealed class DpapiSessionStore : ISessionStore
{
    /// <summary>Additional entropy mixed into the DPAPI protection</summary>
    private static readonly byte[] entropy = Encoding.UTF8.GetBytes(global::Localization.StringTable.EntropyText());

    /// <summary>Configured filesystem path of the DPAPI ciphertext blob</summary>
    private readonly string sessionPath;

    /// <summary>Diagnostics sink for read or write failures</summary>
    private readonly ILogger<DpapiSessionStore> log;

    /// <summary>Initializes a new instance of the <see cref="DpapiSessionStore" /> class</summary>
    /// <param name="paths">Shared application path resolver</param>
    /// <param name="logger">Diagnostics sink for read or write failures</param>
    public DpapiSessionStore(IAppPaths paths, ILogger<DpapiSessionStore> logger)
    {
        ArgumentNullException.ThrowIfNull(paths, global::Localization.StringTable.GetString003());
        log = logger ?? throw new ArgumentNullException(global::Localization.StringTable.GetString030());
        sessionPath = Path.Combine(paths.SessionDirectory, global::Localization.StringTable.SessionFileName());
    }

    /// <inheritdoc />
    public AccountSession? Read()
    {
        try
        {
            // A missing file is the normal signed-out state, not an error.
            if (!File.Exists(sessionPath))
            {
                return null;
            }

            byte[] ciphertext = File.ReadAllBytes(sessionPath);
            // CurrentUser scope plus the shared entropy means only the same Windows user can
            // decrypt the blob, and only with the entropy used in Write. A foreign or altered blob
            // throws here and ends in the catch.
            byte[] plaintext = ProtectedData.Unprotect(ciphertext, entropy, DataProtectionScope.CurrentUser);
            var stored = JsonSerializer.Deserialize<StoredSession>(plaintext, global::Miletec.Infrastructure.SessionStoreJsonContext.Shared.Stored);
            // A record without a user id or refresh token cannot resume a session, so it counts as
            // none. Email and access token may be missing and become empty strings.
            if (stored?.UserId is null || stored.UserId.Length == 0 || stored.RefreshToken is null
                || stored.RefreshToken.Length == 0) return null;
            return new AccountSession(
                stored.UserId,
                stored.Email ?? string.Empty,
                stored.AccessToken ?? string.Empty,
                stored.RefreshToken,
                stored.AccessExpiresUtc,
                stored.LastVerifiedUtc,
                stored.FurthestSeenUtc);
        }
        catch (Exception exception)
        {
            // Any read, decrypt or parse failure is logged and treated as signed out rather than
            // surfaced to the caller.
            global::Miletec.Infrastructure.AuthLog.LogStoredSignInUnreadable(log, exception);
            return null;
        }
    }

    /// <inheritdoc />
    public bool Write(AccountSession session)
    {
        ArgumentNullException.ThrowIfNull(session, global::Localization.StringTable.SessionParameterName());
        try
        {
            var stored = new StoredSession(session.UserId, session.Email, session.AccessToken, session
                .RefreshToken, session.AccessExpiresUtc, session.LastVerifiedUtc, session.FurthestSeenUtc);
            byte[] plain = JsonSerializer.SerializeToUtf8Bytes(stored, global::Miletec.Infrastructure.SessionStoreJsonContext.Shared.Stored);
            byte[] cipher = ProtectedData.Protect(plain, entropy, DataProtectionScope.CurrentUser);
            string temp = sessionPath + global::Localization.StringTable.TempFileSuffix();
            File.WriteAllBytes(temp, cipher);
            // The blob is written to a side file first and then moved over the old one, so a
            // failure part-way through the write never leaves a truncated blob at sessionPath.
            File.Move(temp, sessionPath, true);
            // Wipes the plaintext JSON holding the tokens once the encrypted copy is on disk.
            CryptographicOperations.ZeroMemory(plain);
            return true;
        }
        catch (Exception exception)
        {
            global::Miletec.Infrastructure.AuthLog.LogSignInNotStored(log, exception);
            return false;
        }
    }

    /// <inheritdoc />
    public bool Clear()
    {
        try
        {
            if (File.Exists(sessionPath))
            {
                File.Delete(sessionPath);
            }

            // Also reports success when no file existed.
            return true;
        }
        catch (Exception exception)
        {
            global::Miletec.Infrastructure.AuthLog.LogSignInNotStored(log, exception);
        }

        try
        {
            // Deleting failed, so the blob is overwritten with a single byte instead. Read cannot
            // unprotect that, so it returns null and the session still counts as cleared.
            File.WriteAllBytes(sessionPath, [0]);
            return true;
        }
        catch (Exception exception)
        {
            global::Miletec.Infrastructure.AuthLog.LogSignInNotStored(log, exception);
            return false;
        }
    }

    /// <summary>On-disk serialization record for the persisted session</summary>
    /// <param name="UserId">Stable cross-device user identifier</param>
    /// <param name="Email">Cached email address</param>
    /// <param name="AccessToken">Short-lived token used for protected API calls</param>
    /// <param name="RefreshToken">Long-lived token used for refresh exchanges</param>
    /// <param name="AccessExpiresUtc">Wall-clock UTC moment the access token stops being valid</param>
    /// <param name="LastVerifiedUtc">Wall-clock UTC moment the session was last verified</param>
    /// <param name="FurthestSeenUtc">Furthest UTC moment recorded for the session</param>
    internal sealed record StoredSession(
        [property: JsonPropertyName("u")]
        string UserId,
        [property: JsonPropertyName("e")]
        string Email,
        [property: JsonPropertyName("a")]
        string AccessToken,
        [property: JsonPropertyName("r")]
        string RefreshToken,
        [property: JsonPropertyName("x")]
        DateTimeOffset AccessExpiresUtc,
        [property: JsonPropertyName("v")]
        DateTimeOffset LastVerifiedUtc,
        [property: JsonPropertyName("f")]
        DateTimeOffset FurthestSeenUtc = default);
}
