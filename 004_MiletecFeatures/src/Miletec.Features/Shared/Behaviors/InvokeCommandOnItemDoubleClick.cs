using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that runs a command with the activated item when the user double-clicks a <see cref="ListBox"/> row with the left button.
/// </summary>
/// <remarks>
/// The container's <c>DataContext</c> is the item under the pointer, so the behaviour does not depend on the current selection.
/// </remarks>
public static class InvokeCommandOnItemDoubleClick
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
      typeof(InvokeCommandOnItemDoubleClick),
      new PropertyMetadata(null, OnCommandChanged));

  private static void OnCommandChanged(
    DependencyObject element,
    DependencyPropertyChangedEventArgs e)
  {
    if (element is not ListBox target)
    {
      return;
    }

    // Removing the handler first keeps repeated sets from attaching it twice. A null command
    // leaves the list with none.
    target.MouseDoubleClick -= OnMouseDoubleClick;

    if (e.NewValue is ICommand)
    {
      target.MouseDoubleClick += OnMouseDoubleClick;
    }
  }

  private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    // Double-clicks with the right or middle button are ignored.
    if (e.ChangedButton != MouseButton.Left)
    {
      return;
    }

    // The command is read at event time. A command changed after attachment is the one that runs.
    if (sender is not DependencyObject instance || GetCommand(instance) is not ICommand command)
    {
      return;
    }

    if (e.OriginalSource is not DependencyObject origin)
    {
      return;
    }

    // The ListBox raises this event for a double-click anywhere inside it. Only double-clicks that
    // land in a row, and not on a button, give a container.
    var container = FindContainer(origin);
    if (container is null)
    {
      return;
    }

    var item = container.DataContext;
    // The command can still refuse the item, for example a placeholder row.
    if (command.CanExecute(item))
    {
      command.Execute(item);
    }
  }

  /// <summary>Walks up from the double-clicked element to its item container, or <see langword="null"/>.</summary>
  /// <param name="source">The instance to operate on.</param>
  /// <returns>
  /// The matching <see cref="ListBoxItem"/> value.
  /// </returns>
  private static ListBoxItem? FindContainer(DependencyObject source)
  {
    DependencyObject? current = source;
    while (current is not null)
    {
      // A double-click on a button inside a row is that button's business.
      if (current is ButtonBase)
      {
        return null;
      }

      if (current is ListBoxItem item)
      {
        return item;
      }

      // The walk stops at whichever comes first going upward: a button or a row.
      current = VisualTreeHelper.GetParent(current);
    }

    return null;
  }
}
