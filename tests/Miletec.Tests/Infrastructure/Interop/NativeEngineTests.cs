/*
 * Drives the six Interop wrappers against the engine library loaded beside the tests: media
 * playback, display surfaces, NDI senders, video stills, audio meters and capture devices. The
 * surface and sender tests open a handle, act through it, close it, and check that the closed
 * handle then fails. The tests sit in one class because xUnit runs a class's tests one after
 * another, and the engine has a single player. A four-byte temporary file, made per test instance,
 * is the media the engine opens.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Miletec.Core.Capture;
using Miletec.Core.Output;
using Miletec.Core.Playback;
using Miletec.Core.Screens;
using Miletec.Infrastructure.Interop;

namespace Miletec.Tests.Infrastructure.Interop;

/// <summary>
/// The six Interop classes over the engine's stand-in (stubs/miletec_output, built beside the tests).
/// One class: the engine has one player, so these run one after another.
/// </summary>
public sealed class NativeEngineTests : IDisposable
{
    private static readonly DisplayDevice Display = new(@"\\?\DISPLAY#TEST#1", "Projector", 1280, 720, 1920, 0, false);
    /// <summary>
    /// A fresh GUID per instance, so concurrently running classes never share the file.
    /// </summary>
    private readonly string video = Path.Combine(Path.GetTempPath(), $"miletec-native-{Guid.NewGuid():N}.mp4");

    /// <summary>
    /// xUnit creates a new instance for every test, so each test writes its own file and Dispose
    /// removes it.
    /// </summary>
    public NativeEngineTests() => File.WriteAllBytes(video, [0, 0, 0, 24]);

    public void Dispose() => File.Delete(video);

    [Fact]
    public void A_file_is_opened_played_paused_sought_read_back_and_closed()
    {
        using var engine = new NativeMediaEngine(NullLogger<NativeMediaEngine>.Instance);
        IMediaEngine player = engine;

        // Opening a path that does not exist fails.
        Assert.True(player.Open(video + ".missing", new PlaybackSettings(RepeatMode.Off, 0.8, false)).IsFailure);

        var opened = player.Open(video, new PlaybackSettings(RepeatMode.One, 0.8, false));
        Assert.True(opened.IsSuccess);
        // A fresh open reads as paused at zero, and the reading carries the id that Open returned.
        Assert.Equal(new PlayerReading(opened.Value, PlaybackState.Paused, TimeSpan.Zero, TimeSpan.Zero, true), player.Read());

        player.Play();
        // The sleep lets the playing position move past zero.
        Thread.Sleep(50);
        var playing = player.Read();
        Assert.Equal(PlaybackState.Playing, playing.State);
        Assert.True(playing.Position > TimeSpan.Zero);

        player.Pause();
        var paused = player.Read();
        // Reading before and after a sleep shows that a paused position does not advance.
        Thread.Sleep(20);
        Assert.Equal(PlaybackState.Paused, paused.State);
        Assert.Equal(paused.Position, player.Read().Position);

        // Seek reads back exactly the asked position.
        player.Seek(TimeSpan.FromSeconds(30));
        Assert.Equal(TimeSpan.FromSeconds(30), player.Read().Position);

        // The preview is one frame of the asked size for each file opened.
        var buffer = new byte[64 * 36 * 4];
        // The buffer is 64 × 36 × 4 = 9,216 bytes, four bytes per pixel. Passing 0 as the last
        // frame number asks for whatever frame is available.
        var frame = player.CopyPreview(buffer, 64, 36, 0);
        Assert.Equal(new PreviewFrame((ulong)opened.Value, 64, 36), frame);
        // Asking again with the number just copied gives null: the file has produced no newer
        // frame.
        Assert.Null(player.CopyPreview(buffer, 64, 36, frame!.Value.Number));

        player.Close();
        Assert.Equal(PlayerReading.Idle, player.Read());
        // Reopening after Close returns a larger id than the first open.
        Assert.True(player.Open(video, new PlaybackSettings(RepeatMode.Off, 1, true)).Value > opened.Value);
        player.Close();
    }

    [Fact]
    public void A_surface_is_opened_on_a_display_shown_a_scene_moved_checked_and_closed()
    {
        using var surfaces = new NativeDisplaySurfaces(NullLogger<NativeDisplaySurfaces>.Instance);

        // Open returns a nullable handle; null means the display was refused, as with the zero
        // width below.
        var handle = surfaces.Open(Display);
        Assert.NotNull(handle);
        Assert.True(surfaces.Show(handle.Value, OutputScene.Empty));
        Assert.True(surfaces.Move(handle.Value, Display with { Left = 0, Width = 1920, Height = 1080 }));
        Assert.Equal(DisplayHealth.Good, surfaces.Health(handle.Value));
        // Count follows the open surfaces: 1 now, 0 after Close.
        Assert.Equal(1, surfaces.Count);

        Assert.True(surfaces.Close(handle.Value));
        Assert.Equal(0, surfaces.Count);
        // A closed handle reads as Lost and can no longer show a scene.
        Assert.Equal(DisplayHealth.Lost, surfaces.Health(handle.Value));
        Assert.False(surfaces.Show(handle.Value, OutputScene.Empty));
        Assert.Null(surfaces.Open(Display with { Width = 0 }));
    }

    [Fact]
    public void An_ndi_sender_is_opened_renamed_set_shown_a_scene_and_closed()
    {
        using var senders = new NativeNdiSenders(NullLogger<NativeNdiSenders>.Instance);
        Assert.True(senders.IsAvailable);

        // With NDI reported available, opening a 1920 × 1080 sender at Auto quality gives a
        // handle.
        var handle = senders.Open("MILETEC (Stage)", 1920, 1080, NdiQuality.Auto);
        Assert.NotNull(handle);
        Assert.True(senders.Rename(handle.Value, "MILETEC (Lobby)"));
        Assert.True(senders.SetQuality(handle.Value, NdiQuality.P720));
        Assert.True(senders.Show(handle.Value, OutputScene.Empty));

        Assert.True(senders.Close(handle.Value));
        Assert.Equal(0, senders.Count);
        // Once the sender is closed, renaming its old handle fails.
        Assert.False(senders.Rename(handle.Value, "MILETEC (Gone)"));
    }

    [Fact]
    public async Task A_video_still_is_taken_at_the_asked_size()
    {
        var stills = new NativeVideoStills(NullLogger<NativeVideoStills>.Instance);

        var still = await stills.TakeAsync(video, TimeSpan.FromSeconds(2), 320, 180, CancellationToken.None);

        Assert.NotNull(still);
        // 320 × 180 pixels at four bytes each: 57,600 × 4 = 230,400 bytes.
        Assert.Equal((320, 180, 320 * 180 * 4), (still.Width, still.Height, still.Pixels.Length));
        // A missing file gives null rather than throwing.
        Assert.Null(await stills.TakeAsync(video + ".missing", TimeSpan.Zero, 320, 180, CancellationToken.None));
    }

    [Fact]
    public void A_meter_and_the_capture_list_are_read()
    {
        var meters = new NativeAudioMeters(NullLogger<NativeAudioMeters>.Instance);
        var capture = new NativeCaptureDevices(NullLogger<NativeCaptureDevices>.Instance);

        // The "media" meter reads a zero level.
        Assert.Equal(new AudioLevel(0, 0), meters.Read("media"));
        // A meter name of 65 characters reads as null.
        Assert.Null(meters.Read(new string('k', 65)));
        // No video capture devices are listed, and an unlisted id is not receiving.
        Assert.Empty(capture.List(CaptureKind.Video));
        Assert.False(capture.IsReceiving(CaptureKind.Video, "usb-camera-1"));
    }
}
