/*
 * Maps a screen's icon to a Segoe MDL2 Assets glyph string so bindings can show it; the conversion
 * runs only one way.
 */
using System.Globalization;
using System.Windows.Data;
using Miletec.Core.Screens;

namespace Miletec.Features.Screens;

/// <summary>The glyph for one screen — a Segoe MDL2 Assets codepoint.</summary>
[ValueConversion(typeof(ScreenIcon), typeof(string))]
public sealed class ScreenGlyph : IValueConverter
{
    /// <summary>
    /// Icons without their own case, including None, fall to the last arm's glyph.
    /// </summary>
    public static string For(ScreenIcon icon) => icon switch
    {
        ScreenIcon.Audience => "\uE716",
        ScreenIcon.Stage => "\uE720",
        ScreenIcon.LiveStream => "\uE714",
        _ => "\uE7F4",
    };

    /// <summary>
    /// A null or non-icon value is treated as None, so the binding gets the fallback glyph rather
    /// than an error.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => For(value is ScreenIcon icon ? icon : ScreenIcon.None);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException("A screen's icon is display-only.");
}
