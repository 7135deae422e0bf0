using System.Globalization;
using System.Windows.Data;

using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shared.Converters;

/// <summary>
/// Turns the catalog's song count into the text under a library name.
/// </summary>
/// <remarks>
/// Zero and one get words of their own; any other count is formatted.
/// </remarks>
[ValueConversion(typeof(int), typeof(string))]
public sealed class SongCountConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(
        object value, Type targetType, object parameter, CultureInfo culture) =>
        (value switch { int count => count, long count => (int)count, _ => 0 }) switch
        {
            0 => Text.Get("Songs_CountEmpty"),
            1 => Text.Get("Songs_CountOne"),
            var more => Text.Format("Songs_Count", more),
        };

    /// <inheritdoc />
    public object ConvertBack(
        object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException("A count label is display-only.");
}
