using System.Windows;
using System.Windows.Media;

using Miletec.Core.Abstractions;

namespace Miletec.Features.Shared.Controls;

/// <summary>Applies Miletec's brand chrome to a native frame and its hosted content.</summary>
public static class BrandChrome
{
    public const string TitleBarBrush = "Miletec.Brush.Brand.Navy";

    /// <summary>Marks the window dark and copies the brand colour into that Windows frame.</summary>
    public static void Apply(IWindowChrome chrome, FrameworkElement window, nint handle)
    {
        ArgumentNullException.ThrowIfNull(chrome);
        ArgumentNullException.ThrowIfNull(window);

        chrome.UseDarkTitleBar(handle);
        if (window.TryFindResource(TitleBarBrush) is SolidColorBrush brush)
        {
            var colour = brush.Color;
            chrome.UseTitleBarColour(handle, colour.R, colour.G, colour.B);
        }
    }
}
