using System.Windows;
using System.Windows.Input;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// Attached commands for slide list items: edit, duplicate and delete.
/// </summary>
public static class SlideActions
{
  /// <summary>The dependency property <see cref="GetEditCommand"/> / <see cref="SetEditCommand"/> binds.</summary>
  public static readonly DependencyProperty EditCommandProperty =
    DependencyProperty.RegisterAttached(
      "EditCommand",
      typeof(ICommand),
      typeof(SlideActions));

  /// <summary>The dependency property <see cref="GetDuplicateCommand"/> / <see cref="SetDuplicateCommand"/> binds.</summary>
  public static readonly DependencyProperty DuplicateCommandProperty =
    DependencyProperty.RegisterAttached(
      "DuplicateCommand",
      typeof(ICommand),
      typeof(SlideActions));

  /// <summary>The dependency property <see cref="GetDeleteCommand"/> / <see cref="SetDeleteCommand"/> binds.</summary>
  public static readonly DependencyProperty DeleteCommandProperty =
    DependencyProperty.RegisterAttached(
      "DeleteCommand",
      typeof(ICommand),
      typeof(SlideActions));

  /// <summary>Gets the matching command from <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand? GetEditCommand(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand?)element.GetValue(EditCommandProperty);
  }

  /// <summary>Sets the matching command on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetEditCommand(DependencyObject element, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(EditCommandProperty, value);
  }

  /// <summary>Gets the matching command from <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand? GetDuplicateCommand(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand?)element.GetValue(DuplicateCommandProperty);
  }

  /// <summary>Sets the matching command on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetDuplicateCommand(DependencyObject element, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(DuplicateCommandProperty, value);
  }

  /// <summary>Gets the matching command from <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand? GetDeleteCommand(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand?)element.GetValue(DeleteCommandProperty);
  }

  /// <summary>Sets the matching command on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetDeleteCommand(DependencyObject element, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(DeleteCommandProperty, value);
  }
}
