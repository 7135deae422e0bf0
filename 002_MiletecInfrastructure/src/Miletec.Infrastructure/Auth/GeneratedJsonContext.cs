using System.Collections.Generic;
using System.Text.Json.Serialization;
using Miletec.Infrastructure;

namespace Api.Json;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(SignInRequest))]
[JsonSerializable(typeof(RefreshRequest))]
[JsonSerializable(typeof(ClaimRequest))]
[JsonSerializable(typeof(ReleaseRequest))]
[JsonSerializable(typeof(TokenResponse))]
[JsonSerializable(typeof(ChurchNameResponse))]
[JsonSerializable(typeof(ErrorResponse))]
[JsonSerializable(typeof(ClaimResponse))]
[JsonSerializable(typeof(IReadOnlyList<TrackedLabel>))]
[JsonSerializable(typeof(bool))]
internal sealed partial class DeviceAuthJsonContext : JsonSerializerContext
{
    /// <summary>The context with its own snake_case options (<see cref="JsonSerializerContext"/>'s <c>Default</c>).</summary>
    public static DeviceAuthJsonContext Shared => Default;
}
