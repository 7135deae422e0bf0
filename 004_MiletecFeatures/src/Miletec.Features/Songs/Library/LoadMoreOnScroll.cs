/*
 * Turns an attached command into paging: setting it hooks the element's ScrollChanged event, and
 * each downward scroll that ends within eight units of the bottom of content taller than the
 * viewport runs the command if it can execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Miletec.Features.Songs.Library;

/// <summary>
/// Pages a list inside a <see cref="ScrollViewer"/> by invoking a command when the reader nears the
/// end of the scrollable content.
/// </summary>
public static class LoadMoreOnScroll
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(LoadMoreOnScroll),
        new PropertyMetadata(null, OnCommandChanged));

    public static ICommand? GetCommand(DependencyObject element)
    {
        ArgumentNullException.ThrowIfNull(element);
        return (ICommand?)element.GetValue(CommandProperty);
    }

    public static void SetCommand(DependencyObject element, ICommand? value)
    {
        ArgumentNullException.ThrowIfNull(element);
        element.SetValue(CommandProperty, value);
    }

    private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is not FrameworkElement scrollViewer)
        {
            return;
        }

        // Removing first keeps repeated assignments from stacking handlers, and a null command
        // leaves the element detached.
        scrollViewer.RemoveHandler(ScrollViewer.ScrollChangedEvent, (ScrollChangedEventHandler)OnScrollChanged);
        if (e.NewValue is ICommand)
        {
            scrollViewer.AddHandler(ScrollViewer.ScrollChangedEvent, (ScrollChangedEventHandler)OnScrollChanged);
        }
    }

    private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is not DependencyObject host || GetCommand(host) is not { } command)
        {
            return;
        }

        // Content that fits the viewport, or any upward scroll, never pages.
        if (e.ExtentHeight <= e.ViewportHeight || e.VerticalChange < 0)
        {
            return;
        }

        const double TriggerDistance = 8;
        // With extent 1000 and viewport 300, an offset of 692 gives 992, which meets 1000 − 8 and
        // fires.
        if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - TriggerDistance && command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
}
