/*
 * Source-generated System.Text.Json metadata for CaptureDeviceRecord and arrays of it, exposed
 * under the type-info names Listed and ListedArray through one shared context instance.
 */
namespace Miletec.Infrastructure;

using Miletec.Infrastructure.Interop;
using System.Text.Json.Serialization;

[JsonSerializable(typeof(NativeCaptureDevices.CaptureDeviceRecord), TypeInfoPropertyName = "Listed")]
[JsonSerializable(typeof(NativeCaptureDevices.CaptureDeviceRecord[]), TypeInfoPropertyName = "ListedArray")]
internal sealed partial class DeviceJsonContext : JsonSerializerContext
{
    /// <summary>
    /// The context attaches itself to the options it receives, so it is given a fresh copy of the
    /// default options rather than the shared read-only instance.
    /// </summary>
    public static DeviceJsonContext Shared { get; } =
        new DeviceJsonContext(new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerOptions.Default));
}
