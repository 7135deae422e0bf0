using System.Globalization;
using System.Windows.Data;
using Miletec.Core.Screens;

namespace Miletec.Features.Screens;

/// <summary>The glyph for one settings screen — a Segoe MDL2 Assets codepoint.</summary>
[ValueConversion(typeof(ScreenIcon), typeof(string))]
public sealed class ScreenGlyph : IValueConverter
{
    public static string For(ScreenIcon icon) => icon switch
    {
        ScreenIcon.Account => "\uE716",
        ScreenIcon.Bible => "\uE720",
        ScreenIcon.Language => "\uE93E",
        ScreenIcon.Storage => "\uE80A",
        _ => "\uE7F4",
    };

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => For(value is ScreenIcon icon ? icon : ScreenIcon.General);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException("A screen's icon is display-only.");
}
