using System.Globalization;

using System.Windows.Data;

using System.Windows.Media;

using Miletec.Core.Screens;



namespace Miletec.Features.Shared.Converters;



/// <summary>

/// Converts a <c>#RRGGBB</c> string to a frozen <see cref="SolidColorBrush"/>, memoising

/// by its normalised value so the design surface does not repeatedly parse the same layer

/// colours during a long drag or property change.

/// </summary>

[ValueConversion(typeof(string), typeof(Brush))]

public sealed class HexToBrushConverter : IValueConverter

{

    /// <summary>
    /// This cache is shared by every instance and never pruned, so it keeps one frozen brush per
    /// distinct normalised colour for the life of the process.
    /// </summary>
    private static readonly Dictionary<string, SolidColorBrush> Cache = new(StringComparer.Ordinal);

    private static readonly Lock Gate = new();



    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)

    {

        if (value is not string text || string.IsNullOrWhiteSpace(text))

        {

            // Null or blank text gives no brush rather than a default colour.
            return null;

        }

        // Spellings that normalise to the same text share one cached brush.
        var normalised = HexColor.Normalize(text);

        using (Gate.EnterScope())

        {

            if (Cache.TryGetValue(normalised, out var cached))

            {

                return cached;

            }



            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(normalised));

            // A frozen brush can be handed to many elements and read from other threads.
            brush.Freeze();

            Cache[normalised] = brush;

            return brush;

        }

    }



    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>

        throw new NotSupportedException("Brushes are produced for display only.");

}
