using System;
using System.Collections.Generic;
using System.Linq;
using Miletec.Core.Screens;

namespace Miletec.Core.Output;

/// <summary>
/// Composes the grid that shows every screen's output at once, the way a
/// broadcast switcher's multiview does.
///
/// The composition reuses what is already built rather than painting the whole
/// thing separately: every tile is another screen's single canvas scaled down.
/// </summary>
public static class Multiview
{
    public const int Gap = 24;

    public const int LabelHeight = 52;

    public const string Backdrop = "#16161C";

    public const int MeterWidth = 22;
    public const int MeterGap = 8;

    /// <summary>
    /// Columns and rows for this many screens: one is full screen, two side by
    /// side, then three columns that grow by rows. Kept deliberately simple,
    /// since a producer reads the grid at a glance rather than choosing it.
    /// </summary>
    public static (int Columns, int Rows) Grid(int count) => count switch
    {
        <= 1 => (1, 1),
        2 => (2, 1),
        <= 4 => (2, 2),
        <= 6 => (3, 2),
        _ => (3, (count + 2) / 3),
    };

    /// <summary>
    /// One picture transform per source, in order: picture and name together,
    /// meter to the side of it. Fitted inside its cell at the source's own
    /// shape, because a presenter's screen is a different proportion again from
    /// TV canvas: stretching it would put the presenter out of shape while the
    /// word cloud beside them stayed true, which the audience reads as wrong
    /// even though nobody could say what is wrong with it.
    /// </summary>
    public static IReadOnlyList<WidgetRect> Pictures(
        IReadOnlyList<(int Width, int Height)> sources,
        int canvasWidth,
        int canvasHeight)
    {
        ArgumentNullException.ThrowIfNull(sources);
        if (sources.Count == 0)
            return [];

        // Grid has seven or more screens fill three columns, with rows rounded up by (count + 2) /
        // 3, so seven gives three rows and the last row stands part-empty on the left.
        var (columns, rows) = Grid(sources.Count);

        // Each cell's share of the canvas, picture plus a meter alongside.
        var cellWidth = (double)(canvasWidth - Gap * (columns + 1)) / columns;
        // Gaps run round the outside as well as between cells, so n cells take n + 1 gaps. For
        // example, 1920x1080 with four screens gives cells of (1920 - 72) / 2 = 924 by (1080 - 72)
        // / 2 = 504, and the picture gets 504 - 52 = 452 of that height.
        var cellHeight = (double)(canvasHeight - Gap * (rows + 1)) / rows;

        // Whatever a name needs under the picture.
        var pictureHeight = System.Math.Max(1, cellHeight - LabelHeight);

        var rects = new List<WidgetRect>();
        for (var index = 0; index < sources.Count; index++)
        {
            var column = index % columns;
            var row = index / columns;

            var (width, height) = sources[index];
            // A source with no size yet falls back to 16:9, so the divisions below never use a
            // zero height.
            double shape = width > 0 && height > 0 ? (double)width / height : 16.0 / 9.0;

            // The widest the picture can be and still leave room for its meter.
            var maxWidth = System.Math.Max(1, cellWidth - MeterGap - MeterWidth);

            // Never larger than the cell allows either way round.
            var pictureWidth = System.Math.Min(maxWidth, pictureHeight * shape);
            // Because pictureWidth is capped at pictureHeight * shape, this height never goes past
            // pictureHeight, which keeps the label's strip free under the picture.
            var pictureFit = pictureWidth / shape;

            // The meter adds its own width beside the picture, so pair the two
            // and centre that, or the meter lands off to the cell's right.
            var pairWidth = pictureWidth + MeterGap + MeterWidth;
            var x = Gap + column * (cellWidth + Gap) + ((cellWidth - pairWidth) / 2);
            // Centring happens inside the picture area only, not the whole cell, so the label
            // sitting at the picture's bottom still ends inside its cell.
            var y = Gap + row * (cellHeight + Gap) + ((pictureHeight - pictureFit) / 2);
            rects.Add(new WidgetRect(
                (int)System.Math.Round(x),
                (int)System.Math.Round(y),
                System.Math.Max(1, (int)System.Math.Round(pictureWidth)),
                System.Math.Max(1, (int)System.Math.Round(pictureFit))));
        }
        return rects;
    }

    /// <summary>The meter's slot alongside the picture, to its right and level.</summary>
    public static WidgetRect MeterBeside(WidgetRect picture) => new(
        picture.Right + MeterGap,
        picture.Y,
        MeterWidth,
        picture.Height);

    /// <summary>
    /// The whole thing as one scene for one window: a backdrop, then each
    /// screen's widgets scaled into its cell. Returning a scene keeps the
    /// renderer, libass and the camera player usable exactly as they are.
    /// </summary>
    public static OutputScene Compose(int canvasWidth, int canvasHeight, IReadOnlyList<MultiviewTile> tiles)
    {
        ArgumentNullException.ThrowIfNull(tiles);

        var widgets = new List<OutputWidget>(1)
        {
            new(0, 0, canvasWidth, canvasHeight,
                null, new OutputPanel(Backdrop), null, null, null),
        };

        // Pictures returns one rect per tile in the same order, so rects[index] belongs to
        // tiles[index]. With no tiles the scene holds only the backdrop.
        var rects = Pictures(tiles.Select(t => (t.Scene.CanvasWidth, t.Scene.CanvasHeight)).ToList(),
            canvasWidth, canvasHeight);

        for (var index = 0; index < tiles.Count; index++)
        {
            var tile = tiles[index];
            var rect = rects[index];

            widgets.Add(new OutputWidget(rect.X, rect.Y, rect.Width, rect.Height,
                null, new OutputPanel("#1A1A22"), null, null, null));

            // A presenter's screen is not the TV's shape, so a widget has to be
            // moved by the same shrink the whole screen got rather than relaid
            // out: placing graphics is the presenter's work, and shrinking the
            // screen must not undo it.
            var scale = tile.Scene.CanvasWidth > 0 ? (double)rect.Width / tile.Scene.CanvasWidth : 0;
            // Scale comes from width alone. The rect keeps the source's shape, so the height ratio
            // matches up to rounding. A zero-width scene gives scale 0, and every widget shrinks
            // to 1x1 at the rect's corner.
            foreach (var widget in tile.Scene.Widgets)
                widgets.Add(Scaled(widget, rect.X, rect.Y, scale));

            widgets.Add(Label(tile.Name, rect));

            // The level sits beside the picture it meters, not along the bottom:
            // a presenter is not the same proportion as the TV canvas, so there
            // is no room along the cell's bottom, and a meter there would read
            // as part of the caption rather than as that source's level.
            var meter = MeterBeside(rect);
            // The meter fits within the cell because its width and gap were taken off the
            // picture's maximum width.
            widgets.Add(new OutputWidget(meter.X, meter.Y, meter.Width, meter.Height,
                null, null, null, null, null, new OutputMeter(tile.Scene.Meter)));
        }

        return new OutputScene(canvasWidth, canvasHeight, widgets);
    }

    /// <summary>
    /// A widget at the tile's own scale, so a lower third still sits where it
    /// was laid out on that screen rather than being laid out afresh.
    /// </summary>
    public static OutputWidget Scaled(OutputWidget widget, int left, int top, double scale)
    {
        ArgumentNullException.ThrowIfNull(widget);

        // Only position, size and text spacing change. Every other member of the widget is carried
        // over as it is.
        return widget with
        {
            X = left + (int)System.Math.Round(widget.X * scale),
            Y = top + (int)System.Math.Round(widget.Y * scale),
            Width = System.Math.Max(1, (int)System.Math.Round(widget.Width * scale)),
            Height = System.Math.Max(1, (int)System.Math.Round(widget.Height * scale)),

            // Type size and its spacing are one thought: shrink only the size and an
            // outline and shadow stay full-weight around small type.
            Text = widget.Text is { } text
                ? text with
                {
                    Size = text.Size * scale,
                    PaddingTop = text.PaddingTop * scale,
                    PaddingRight = text.PaddingRight * scale,
                    PaddingBottom = text.PaddingBottom * scale,
                    PaddingLeft = text.PaddingLeft * scale,
                    ShadowDepth = text.ShadowDepth * scale,
                }
                : null,
        };
    }

    /// <summary>
    /// The label is as wide as the picture, not the cell, and starts right at the picture's bottom
    /// edge.
    /// </summary>
    private static OutputWidget Label(string name, WidgetRect cell) => new(
        cell.X,
        cell.Bottom,
        cell.Width,
        LabelHeight,
        null,
        null,
        new OutputText(
            NdiName.StripUnsafe(name),
            "#FFFFFF",
            600,
            false,
            "#000000",
            0.85,
            null,
            26,
            1.1,
            0,
            "8",
            10,
            4,
            8,
            4,
            1,
            0,
            6),
        null,
        null,
        null);
}
