using System.Windows;
using System.Windows.Input;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that binds a command to a control's Loaded event. It gives a screen a hook for work that should start when a view appears.
/// </summary>
public static class LoadedCommand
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
      typeof(LoadedCommand),
      new PropertyMetadata(null, OnCommandChanged));

  private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
  {
    if (element is not FrameworkElement target)
    {
      return;
    }

    target.Loaded -= OnLoaded;

    if (e.NewValue is ICommand)
    {
      target.Loaded += OnLoaded;
    }
  }

  private static void OnLoaded(object sender, RoutedEventArgs e)
  {
    if (sender is not DependencyObject instance || GetCommand(instance) is not ICommand command)
    {
      return;
    }

    if (command.CanExecute(null))
    {
      command.Execute(null);
    }
  }
}
