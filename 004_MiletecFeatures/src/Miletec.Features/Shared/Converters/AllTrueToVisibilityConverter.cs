/*
 * Maps several bound values to Visible only when at least one value is given and every value is a
 * boxed true.
 */
using System.Windows;



namespace Miletec.Features.Shared.Converters;



/// <summary>

/// Shows its element only when every one of its bindings is <c>true</c>.

/// </summary>

public sealed class AllTrueToVisibilityConverter : System.Windows.Data.IMultiValueConverter

{

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)

    {

        // A null or empty array collapses, since All alone would pass it; a value that is not a
        // bool, such as a string, counts as false.
        var shown = values is { Length: > 0 }

            && values.All(value => value is bool and true);



        return shown ? Visibility.Visible : Visibility.Collapsed;

    }



    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)

        => throw new NotSupportedException("Visibility does not convert back to the conditions behind it.");

}
