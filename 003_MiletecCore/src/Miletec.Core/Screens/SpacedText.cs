namespace Miletec.Core.Screens;

/// <summary>
/// Lays a text out by hand, one glyph at a time, between words and between lines -
/// and measures that same layout, so the editor can size a line to fit its widget.
/// </summary>
public static class SpacedText
{
    /// <summary>
    /// Breaks <paramref name="text"/> at line feeds and spaces so that each line fits
    /// within <paramref name="availableWidth"/>, counting <paramref name="spacing"/>
    /// after every glyph. A word wider than that stays whole on a line of its own.
    /// </summary>
    /// <returns>
    /// One entry per line, each one a run of (glyph, measured width) pairs in
    /// reading order - still one entry per line when a line is empty.
    /// </returns>
    /// <remarks>
    /// <paramref name="widthOf"/> is asked once per distinct character per call.
    /// </remarks>
    public static IReadOnlyList<IReadOnlyList<(string Glyph, double Width)>> Wrap(
        string text, Func<char, double> widthOf, double spacing,
        double availableWidth)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(widthOf);

        // Each distinct character is measured once per call.
        var widths = new Dictionary<char, double>();

        var lines = new List<IReadOnlyList<(string Glyph, double Width)>>();

        foreach (var paragraph in text.Split('\n'))
        {
            var line = new List<(string Glyph, double Width)>();
            var used = 0d;

            foreach (var word in paragraph.Split(' '))
            {
                // The word's own run, with its leading space, measured as a whole
                // before deciding whether it still fits the line.
                var run = new List<(string Glyph, double Width)>();
                var runWidth = 0d;
                var measured = line.Count > 0 ? " " + word : word;

                for (var i = 0; i < measured.Length; i++)
                {
                    var glyph = measured[i];

                    if (!widths.TryGetValue(glyph, out var width))
                    {
                        width = widthOf(glyph);
                        widths[glyph] = width;
                    }

                    run.Add((glyph.ToString(), width));
                    runWidth += width + spacing;
                }

                if (line.Count > 0 && used + runWidth > availableWidth)
                {
                    lines.Add(line);
                    line = [];
                    used = 0d;

                    if (run.Count > 0 && run[0].Glyph is " ") { run.RemoveAt(0); }

                    runWidth = run.Sum(glyph => glyph.Width + spacing);
                }

                line.AddRange(run);
                used += runWidth;
            }

            lines.Add(line);
        }

        return lines;
    }

    /// <summary>
    /// Measures the text that <see cref="Wrap"/> produced with the same spacing:
    /// the width of its widest line, and the height of all of them - each line
    /// given an equally spaced height.
    /// </summary>
    public static (double Width, double Height) Measure(
        IReadOnlyList<IReadOnlyList<(string Glyph, double Width)>> lines,
        double spacing, double lineHeight)
    {
        ArgumentNullException.ThrowIfNull(lines);

        var width = 0d;
        foreach (var line in lines)
        {
            width = Math.Max(width,
                line.Sum(glyph => glyph.Width + spacing));
        }

        return (width, lines.Count * lineHeight);
    }
}
