using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that selects the <see cref="ListBox"/> row under the pointer on a preview right-click, without moving keyboard focus.
/// </summary>
public static class SelectOnRightClick
{
  /// <summary>Gets whether <paramref name="element"/> is enabled, or <see langword="false"/> otherwise.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The IsEnabled value.
  /// </returns>
  public static bool GetIsEnabled(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (bool)element.GetValue(IsEnabledProperty);
  }

  /// <summary>Sets whether <paramref name="element"/> is enabled.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The bool value to write.</param>
  public static void SetIsEnabled(DependencyObject element, bool value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(IsEnabledProperty, value);
  }

  /// <summary>The dependency property backing <see cref="GetIsEnabled"/> and <see cref="SetIsEnabled"/>.</summary>
  public static readonly DependencyProperty IsEnabledProperty =
    DependencyProperty.RegisterAttached(
      "IsEnabled",
      typeof(bool),
      typeof(SelectOnRightClick),
      new PropertyMetadata(false, OnIsEnabledChanged));

  private static void OnIsEnabledChanged(
    DependencyObject element,
    DependencyPropertyChangedEventArgs e)
  {
    if (element is not ListBox target)
    {
      return;
    }

    target.PreviewMouseRightButtonDown -= OnRightButtonDown;

    if (e.NewValue is true)
    {
      target.PreviewMouseRightButtonDown += OnRightButtonDown;
    }
  }

  private static void OnRightButtonDown(object sender, MouseButtonEventArgs e)
  {
    if (e.OriginalSource is not DependencyObject current)
    {
      return;
    }

    var container = FindContainer(current);
    if (container is not null)
    {
      container.IsSelected = true;
    }
  }

  /// <summary>Walks up from the originating element to the list box item that hosts it.</summary>
  /// <param name="source">The instance to operate on.</param>
  /// <returns>
  /// The matching <see cref="ListBoxItem"/> value.
  /// </returns>
  private static ListBoxItem? FindContainer(DependencyObject source)
  {
    DependencyObject? element = source;
    while (element is not null)
    {
      if (element is ListBoxItem item)
      {
        return item;
      }

      element = VisualTreeHelper.GetParent(element);
    }

    return null;
  }
}
