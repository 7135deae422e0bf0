using System.Windows;

using System.Windows.Data;



namespace Miletec.Features.Shared.Converters;



/// <summary>

/// Collapses the element when the value is <c>true</c> and shows it otherwise.

/// </summary>

[ValueConversion(typeof(bool), typeof(Visibility))]

public sealed class InverseBooleanToVisibilityConverter : IValueConverter

{

    /// <summary>
    /// Only a boxed true collapses the element. False, null and non-bool values all show it.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>

        value is true ? Visibility.Collapsed : Visibility.Visible;



    /// <summary>
    /// Hidden and Collapsed both read back as true, and anything else reads back as false.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>

        value is Visibility visibility && visibility is Visibility.Hidden or Visibility.Collapsed;

}
