using System;
using System.Globalization;
using System.Windows.Data;

using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Backgrounds;

/// <summary>Renders a background count in the current UI language.</summary>
/// <remarks>
///     The overlay's own window resources are written when it opens and are not rewritten when the
///     language changes, so the category cards bind to this rather than to a string written there.
/// </remarks>
[ValueConversion(typeof(int), typeof(string))]
public sealed class BackgroundCount : IValueConverter
{
    public static string Label(int count)
    {
        return count == 1 ? Text.Get("Bg_OneItem") : Text.Format("Bg_Items", count);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var count = value is int number ? number : 0;

        return Label(count);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException("A count label is display-only.");
    }
}
