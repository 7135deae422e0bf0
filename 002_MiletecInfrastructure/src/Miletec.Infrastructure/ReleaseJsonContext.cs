using System.Text.Json;
using System.Text.Json.Serialization;

namespace Miletec.Infrastructure
{
    /// <summary>
    /// Source-generated System.Text.Json contract metadata for the published release record.
    /// </summary>
    [JsonSerializable(typeof(PublishedRelease), TypeInfoPropertyName = "ReleaseResponse")]
    internal sealed partial class ReleaseJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Binding a context sets the options' resolver, and JsonSerializerOptions.Default is
        /// read-only, so a copy of it is passed instead.
        /// </summary>
        private static readonly ReleaseJsonContext SharedInstance = new ReleaseJsonContext(new JsonSerializerOptions(JsonSerializerOptions.Default));

        /// <summary>
        /// A context bound to its own copy of the library's default options.
        /// </summary>
        public static ReleaseJsonContext Shared => SharedInstance;
    }
}
