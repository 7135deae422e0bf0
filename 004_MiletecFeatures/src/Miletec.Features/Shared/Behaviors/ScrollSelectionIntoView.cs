using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that scrolls <see cref="Selector.SelectedItem"/> into view whenever the selection changes.
/// </summary>
public static class ScrollSelectionIntoView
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
      typeof(ScrollSelectionIntoView),
      new PropertyMetadata(false, OnIsEnabledChanged));

  private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
  {
    if (element is not ListBox target)
    {
      return;
    }

    target.SelectionChanged -= OnSelectionChanged;

    if (e.NewValue is true)
    {
      target.SelectionChanged += OnSelectionChanged;
    }
  }

  private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    if (sender is ListBox list && list.SelectedItem is { } selected)
    {
      list.ScrollIntoView(selected);
    }
  }
}
