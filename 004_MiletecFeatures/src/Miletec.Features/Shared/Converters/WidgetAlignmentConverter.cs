using System.Windows.Data;
using System.Windows;

using Miletec.Core.Screens;

using TextAlignment = System.Windows.TextAlignment;

namespace Miletec.Features.Shared.Converters;

/// <summary>Maps a projection directive onto the WPF text alignment used by the editor canvas.</summary>
[ValueConversion(typeof(WidgetTextAlignment), typeof(TextAlignment))]
public sealed class WidgetAlignmentConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(
        object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is WidgetTextAlignment alignment ? alignment switch
        {
            WidgetTextAlignment.Left => TextAlignment.Left,
            WidgetTextAlignment.Right => TextAlignment.Right,
            WidgetTextAlignment.Justify => TextAlignment.Justify,
            _ => TextAlignment.Center,
        } : TextAlignment.Center;

    /// <inheritdoc />
    public object ConvertBack(
        object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is TextAlignment alignment ? alignment switch
        {
            TextAlignment.Left => WidgetTextAlignment.Left,
            TextAlignment.Right => WidgetTextAlignment.Right,
            TextAlignment.Justify => WidgetTextAlignment.Justify,
            _ => WidgetTextAlignment.Center,
        } : WidgetTextAlignment.Center;
}
