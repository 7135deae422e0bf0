namespace Miletec.Core.Screens;

/// <summary>
/// Finds the point size a widget will actually be drawn at, by asking the renderer
/// how big a line comes to - over and over, not once.
/// </summary>
/// <remarks>
/// The search is a bisection, asking the measurement once per pass; no measurement
/// is kept between asks.
/// </remarks>
public static class TextFit
{
    public const double MinFontSize = 8;
    public const double MaxFontSize = 400;

    /// <summary>
    /// How many times the range is halved.
    /// </summary>
    public const int Passes = 8;

    /// <summary>
    /// The largest size the text fits at, by searching between <see cref="MinFontSize"/>
    /// and <see cref="MaxFontSize"/>. Text that never fits gets the minimum.
    /// </summary>
    public static double Largest(
        Func<double, (double Width, double Height)> measure,
        double availableWidth, double availableHeight)
    {
        ArgumentNullException.ThrowIfNull(measure);

        var low = MinFontSize;
        var high = MaxFontSize;

        for (var pass = 0; pass < Passes; pass++)
        {
            var middle = (low + high) / 2;
            var (width, height) = measure(middle);

            if (height <= availableHeight && width <= availableWidth) { low = middle; }
            else { high = middle; }
        }

        return low;
    }

    /// <summary>
    /// The size the text fits at, never more than <paramref name="wanted"/> - how a
    /// declared size is still drawn, narrowed to whatever the widget gives.
    /// </summary>
    /// <remarks>
    /// A size that already fits, or is no more than <see cref="MinFontSize"/>, is
    /// returned after one measurement; otherwise the range from
    /// <see cref="MinFontSize"/> up to <paramref name="wanted"/> is bisected.</remarks>
    public static double AtMost(
        Func<double, (double Width, double Height)> measure,
        double availableWidth, double availableHeight, double wanted)
    {
        ArgumentNullException.ThrowIfNull(measure);

        var (width, height) = measure(wanted);
        if ((height <= availableHeight && width <= availableWidth) || wanted <= MinFontSize)
        {
            return wanted;
        }

        var low = MinFontSize;
        var high = wanted;

        for (var pass = 0; pass < Passes; pass++)
        {
            var middle = (low + high) / 2;
            (width, height) = measure(middle);

            if (height <= availableHeight && width <= availableWidth) { low = middle; }
            else { high = middle; }
        }

        return low;
    }
}
