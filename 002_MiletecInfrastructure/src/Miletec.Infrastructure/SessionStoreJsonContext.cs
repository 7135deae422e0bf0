using System.Text.Json;
using System.Text.Json.Serialization;
using Miletec.Infrastructure.Accounts;

namespace Miletec.Infrastructure;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for <see cref="DpapiSessionStore.StoredSession"/>
/// — keeps the JSON path AOT-safe under <c>PublishTrimmed=true</c> (native/publish.ps1 runs with
/// IL2026/IL3050 at error severity). Default options: <c>PropertyNamingPolicy = null</c>.
/// </summary>
[JsonSerializable(typeof(DpapiSessionStore.StoredSession), TypeInfoPropertyName = "Stored")]
internal sealed partial class SessionStoreJsonContext : JsonSerializerContext
{
    public static SessionStoreJsonContext Shared { get; } =
        new SessionStoreJsonContext(new JsonSerializerOptions(JsonSerializerOptions.Default));
}
