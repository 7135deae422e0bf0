/*
 * Maps the app's BackgroundFit to a WPF Stretch and back: Fill to Fill, Fit to Uniform, and
 * anything else to UniformToFill.
 */
using System.Windows;

using Miletec.Core.Backgrounds;



namespace Miletec.Features.Shared.Converters;



/// <summary>

/// Translates the app's <see cref="BackgroundFit"/> choice into the WPF <c>Stretch</c>

/// the audience screen draws a picture with.

/// </summary>

public sealed class BackgroundFitConverter : System.Windows.Data.IValueConverter

{

    /// <summary>
    /// Any other fit, including Crop, and any value that is not a BackgroundFit fall back to
    /// UniformToFill, so an unset binding still crops.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>

        value is BackgroundFit fit

            ? fit switch

            {

                BackgroundFit.Fill => System.Windows.Media.Stretch.Fill,

                BackgroundFit.Fit => System.Windows.Media.Stretch.Uniform,

                _ => System.Windows.Media.Stretch.UniformToFill,

            }

            : System.Windows.Media.Stretch.UniformToFill;



    /// <summary>
    /// UniformToFill, None and any value that is not a Stretch all come back as Crop, so None does
    /// not round-trip.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>

        value is System.Windows.Media.Stretch stretch

            ? stretch switch

            {

                System.Windows.Media.Stretch.Fill => BackgroundFit.Fill,

                System.Windows.Media.Stretch.Uniform => BackgroundFit.Fit,

                _ => BackgroundFit.Crop,

            }

            : BackgroundFit.Crop;

}
