using System.Text.Json.Serialization;

namespace Miletec.Infrastructure;

/// <summary>One release, with the feed's snake_case field names.</summary>
internal sealed record PublishedRelease(
    [property: JsonPropertyName("known")] bool Known,
    [property: JsonPropertyName("version")] string Version,
    [property: JsonPropertyName("released_at")] DateTimeOffset ReleasedAt,
    [property: JsonPropertyName("download_url")] string DownloadUrl,
    [property: JsonPropertyName("notes")] string Notes);
