using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that runs a command with the clicked item when the user releases the left button over a <see cref="ListBox"/> row.
/// </summary>
public static class InvokeCommandOnItemClick
{
  /// <summary>Gets the command from <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetCommand(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand)element.GetValue(CommandProperty);
  }

  /// <summary>Sets the command on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetCommand(DependencyObject element, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(CommandProperty, value);
  }

  /// <summary>The dependency property backing <see cref="GetCommand"/> and <see cref="SetCommand"/>.</summary>
  public static readonly DependencyProperty CommandProperty =
    DependencyProperty.RegisterAttached(
      "Command",
      typeof(ICommand),
      typeof(InvokeCommandOnItemClick),
      new PropertyMetadata(null, OnCommandChanged));

  private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
  {
    if (element is not ListBox target)
    {
      return;
    }

    // Removing the handler first keeps repeated sets from attaching it twice. The tunnelling
    // preview event reaches the ListBox before the row's own handlers can mark the release
    // handled.
    target.PreviewMouseLeftButtonUp -= OnMouseLeftButtonUp;

    // A null or non-command value leaves the list with no handler attached.
    if (e.NewValue is ICommand)
    {
      target.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
    }
  }

  private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
  {
    var source = sender as DependencyObject;
    if (source is null || GetCommand(source) is not ICommand command || e.OriginalSource is not DependencyObject origin)
    {
      return;
    }

    // A release over empty space or scroll bars has no row above it, so nothing runs.
    var container = FindContainer(origin);
    if (container is null)
    {
      return;
    }

    // The row's DataContext is the item shown in that row.
    var item = container.DataContext;
    if (command.CanExecute(item))
    {
      command.Execute(item);
    }
  }

  private static ListBoxItem? FindContainer(DependencyObject source)
  {
    DependencyObject? current = source;
    while (current is not null)
    {
      if (current is ListBoxItem item)
      {
        return item;
      }

      current = VisualTreeHelper.GetParent(current);
    }

    return null;
  }
}
