/*
 * Lists the cameras or microphones the native output library reports and asks it whether one
 * device is receiving. List passes a fresh 64 KiB buffer and reads the return value as the number
 * of bytes written. It parses those bytes as a JSON array of id and name records and builds the
 * device list from them. A throwing native call or malformed JSON gives an empty list plus a
 * warning log entry. IsReceiving turns the library's state code into a three-way answer. The
 * logger is the only shared state between the two methods.
 */
#nullable enable

namespace Miletec.Infrastructure.Interop;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Extensions.Logging;

using Miletec.Core.Capture;

/// <summary>The cameras and microphones attached to <em>this</em> computer, from the output library.</summary>
public sealed class NativeCaptureDevices : ICaptureDevices
{
    private readonly ILogger<NativeCaptureDevices> logger;

    /// <summary>Creates the enumerator.</summary>
    public NativeCaptureDevices(ILogger<NativeCaptureDevices> logger)
        => this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <inheritdoc/>
    public IReadOnlyList<CaptureDevice> List(CaptureKind kind)
    {
        // A new buffer is made on every call, so concurrent calls never share one.
        var buffer = new byte[ListBuffer];

        int written;
        try
        {
            written = miletec_capture_devices((int)kind, buffer, (nuint)buffer.Length);
        }
        catch (Exception fault)
        {
            InteropLogMessages.CaptureListFailed(this.logger, fault);
            return Array.Empty<CaptureDevice>();
        }

        // A return of zero or less gives an empty list without parsing anything.
        if (written <= 0) return Array.Empty<CaptureDevice>();

        try
        {
            // Only the first written bytes are parsed, so the unused zeroed tail of the buffer is
            // never read as JSON.
            var listed = JsonSerializer.Deserialize(
                buffer.AsSpan(0, written), DeviceJsonContext.Shared.ListedArray);

            // A JSON literal null deserializes to null here and is treated like an empty list.
            if (listed is null) return Array.Empty<CaptureDevice>();

            var devices = new List<CaptureDevice>(listed.Length);
            foreach (var device in listed)
            {
                // An endpoint with no id cannot be handed to the output model later, so it is
                // not offered: a card the player would then refuse would be a dead end on
                // screen.
                var id = CameraValidation.Clean(device.Id);
                if (id.Length == 0) continue;

                var name = CameraValidation.CleanName(device.Name);
                // A record with id "cam1" and a blank name is offered as "cam1"; every device
                // takes the kind that was asked for, not one from the JSON.
                devices.Add(new CaptureDevice(id, name.Length == 0 ? id : name, kind));
            }

            // The logged count is the number kept after dropping id-less entries, not the raw
            // number parsed.
            InteropLogMessages.CaptureDevicesAttached(this.logger, kind, devices.Count);
            return devices;
        }
        catch (JsonException fault)
        {
            InteropLogMessages.CaptureListFailed(this.logger, fault);
            return Array.Empty<CaptureDevice>();
        }
    }

    /// <inheritdoc/>
    public bool? IsReceiving(CaptureKind kind, string device)
    {
        // A device string that CameraValidation rejects returns null without calling the library.
        if (!CameraValidation.IsDevice(device)) return null;

        try
        {
            var utf8 = Encoding.UTF8.GetBytes(device);
            var state = miletec_capture_receiving((int)kind, utf8, (nuint)utf8.Length);

            // 0 means not receiving and 1 means receiving; any other code, such as -1, means
            // unknown and gives null.
            return state switch
            {
                0 => false,
                1 => true,
                _ => null,
            };
        }
        catch (Exception fault)
        {
            InteropLogMessages.CaptureListFailed(this.logger, fault);
            return null;
        }
    }

    [DllImport("miletec_output", EntryPoint = "miletec_capture_devices", ExactSpelling = true,
               CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int miletec_capture_devices(int kind, byte[] buffer, nuint capacity);

    [DllImport("miletec_output", EntryPoint = "miletec_capture_receiving", ExactSpelling = true,
               CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
    private static extern int miletec_capture_receiving(int kind, byte[] device, nuint length);

    // Room for a few dozen long friendly names.
    private const int ListBuffer = 64 * 1024;

    // One endpoint as the output library reports it: an id and a name.
    internal sealed record CaptureDeviceRecord(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("name")] string Name);
}
