/*
 * Builds one output frame for a screen from its widgets and the current live content. When not
 * sending, it returns a standby frame tagged with the screen's meter key. Otherwise it takes the
 * audio source from the first camera widget with a usable sound device. It then walks the widgets
 * in drawing order, giving each a background, live media, camera, panel and styled text, and drops
 * any widget with nothing to show.
 */
using Miletec.Core.Backgrounds;
using Miletec.Core.Live;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Playback;
using Miletec.Core.Screens;

namespace Miletec.Core.Output;

public static class SceneBuilder
{
	/// <summary>One frame of a screen: the background (where the widget uses it) then the widgets in order, ending with the topmost.</summary>
	public static OutputScene Build(Screen screen, IReadOnlyList<ScreenWidget> widgets, LiveContent content, string backgroundPath,
		BackgroundKind backgroundKind, bool sending = true, string? standbyPath = null, bool transparent = false)
	{
		// backgroundPath is not checked here; a null path just means no background at the check
		// below.
		ArgumentNullException.ThrowIfNull(screen);
		ArgumentNullException.ThrowIfNull(widgets);
		ArgumentNullException.ThrowIfNull(content);

		if (!sending)
			return Standby(screen, standbyPath, transparent) with { Meter = MeterKeys.Screen(screen.Id) };

		var drawn = new List<OutputWidget>();
		// Every kind on the screen goes to TextFor, so a widget's text can depend on which other
		// widgets are present.
		var kinds = widgets.Select(w => w.Kind).ToArray();

		// The first camera widget that takes sound names the mic to take it from.
		var audioSource = string.Empty;
		foreach (var it in widgets)
		{
			if (!WidgetCatalog.IsCamera(it.Kind) || !it.CameraAudio) continue;
			var name = Miletec.Core.Capture.CameraValidation.Clean(it.CameraAudioDevice);
			// A camera whose device name cleans to empty does not end the search; the next camera
			// widget is tried.
			if (name.Length > 0) { audioSource = name; break; }
		}
		var sound = MediaSound.Sends(widgets);
		var live = content.Media;
		// When this is true, no widget gets the saved background, so live media is never hidden
		// under it.
		var showingMedia = live is not null && live.HasPicture && kinds.Any(WidgetCatalog.IsMedia);

		foreach (var it in WidgetCatalog.InDrawingOrder(widgets, static w => w.Kind))
		{
			if (!WidgetCatalog.IsDrawn(it.Kind)) continue;

			var isMedia = WidgetCatalog.IsMedia(it.Kind);
			// Fitted inside the safe area so nothing falls off the edge.
			var style = SafeArea.Apply(it.Style.Normalize(), it.Bounds, screen.CanvasWidth, screen.CanvasHeight, screen.SafeMargin);

			OutputMedia? background = it.UsesBackground && backgroundPath is not null && !showingMedia
				? new OutputMedia(backgroundPath, backgroundKind == BackgroundKind.Video, Fit(it.BackgroundFit))
				: null;

			OutputPlayer? player = null;
			// Live video goes to a player, while a still picture takes the background slot with
			// the live file's path.
			if (isMedia && showingMedia && live is not null)
			{
				if (live.Kind == MediaKind.Video)
					player = new OutputPlayer(Fit(it.BackgroundFit));
				else
					background = new OutputMedia(live.Path, false, Fit(it.BackgroundFit));
			}

			OutputCamera? camera = WidgetCatalog.IsCamera(it.Kind) && it.CameraVideo && Miletec.Core.Capture.CameraValidation.Clean(it.CameraVideoDevice) is { Length: > 0 } cam
				? new OutputCamera(cam, Fit(it.CameraFit))
				: null;

			var text = TextCase.Apply(content.TextFor(it.Kind, kinds), style.Capitalization);
			// A widget with nothing to draw is left out of the scene.
			if (text.Length == 0 && background is null && camera is null && player is null && !style.HasBackground)
				continue;

			drawn.Add(new OutputWidget(
				it.Bounds.X, it.Bounds.Y, it.Bounds.Width, it.Bounds.Height,
				background,
				style.HasBackground ? new OutputPanel(style.BackgroundColor, style.BackgroundOpacity) : null,
				text.Length == 0 ? null : new OutputText(
					text, style.FontFamily, style.FontWeight, style.IsItalic, style.TextColor, style.TextOpacity, style.OutlineColor,
					style.FontSize, style.LineHeight, style.LetterSpacing, Align(style.Alignment),
					style.PaddingTop, style.PaddingRight, style.PaddingBottom, style.PaddingLeft, WidgetCatalog.MinLines(it.Kind),
					style.ShadowDepth, style.OutlineWidth),
				camera,
				player,
				null));
		}

		return new OutputScene(screen.CanvasWidth, screen.CanvasHeight, drawn, transparent, audioSource, sound, MediaSound.MeterKey(screen.Id, widgets));
	}

	/// <summary>The auditioned file on its own when there is one; otherwise blank - the same look as when nothing is on air.</summary>
	private static OutputScene Standby(Screen screen, string? standbyPath, bool transparent)
	{
		// Null and empty both give an empty canvas with no audio source and no sound.
		if (string.IsNullOrEmpty(standbyPath))
			return new OutputScene(screen.CanvasWidth, screen.CanvasHeight, Array.Empty<OutputWidget>(), transparent, string.Empty, false, string.Empty);

		// The standby file covers the whole canvas, cropped, and is drawn as a still image.
		var fill = new OutputWidget(0, 0, screen.CanvasWidth, screen.CanvasHeight, new OutputMedia(standbyPath, false, OutputFit.Crop), null, null, null, null, null);
		return new OutputScene(screen.CanvasWidth, screen.CanvasHeight, new[] { fill }, transparent, string.Empty, false, string.Empty);
	}

	/// <summary>
	/// Any value other than Fill or Fit, including undefined ones, falls back to Crop.
	/// </summary>
	private static string Fit(BackgroundFit f) => f switch
	{
		BackgroundFit.Fill => OutputFit.Fill,
		BackgroundFit.Fit => OutputFit.Fit,
		_ => OutputFit.Crop
	};

	/// <summary>
	/// Anything but Left or Right, including undefined values, is centred.
	/// </summary>
	private static string Align(WidgetTextAlignment a) => a switch
	{
		WidgetTextAlignment.Left => OutputText.Left,
		WidgetTextAlignment.Right => OutputText.Right,
		_ => OutputText.Center
	};
}
