using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// Attached keyboard bindings for presentation navigation. Right and Left move one slide forward and back. Ctrl+Down and Ctrl+Up move one line.
/// </summary>
/// <remarks>
/// The keys are ignored while an input control that uses them itself has keyboard focus.
/// </remarks>
public static class PresentationKeys
{
  /// <summary>The dependency property <see cref="NextSlide"/>.</summary>
  public static readonly DependencyProperty NextSlideProperty =
    DependencyProperty.RegisterAttached(
      "NextSlide",
      typeof(ICommand),
      typeof(PresentationKeys),
      new PropertyMetadata(null, OnCommandChanged));

  /// <summary>The dependency property <see cref="PreviousSlide"/>.</summary>
  public static readonly DependencyProperty PreviousSlideProperty =
    DependencyProperty.RegisterAttached(
      "PreviousSlide",
      typeof(ICommand),
      typeof(PresentationKeys),
      new PropertyMetadata(null, OnCommandChanged));

  /// <summary>The dependency property <see cref="NextLines"/>.</summary>
  public static readonly DependencyProperty NextLinesProperty =
    DependencyProperty.RegisterAttached(
      "NextLines",
      typeof(ICommand),
      typeof(PresentationKeys),
      new PropertyMetadata(null, OnCommandChanged));

  /// <summary>The dependency property <see cref="PreviousLines"/>.</summary>
  public static readonly DependencyProperty PreviousLinesProperty =
    DependencyProperty.RegisterAttached(
      "PreviousLines",
      typeof(ICommand),
      typeof(PresentationKeys),
      new PropertyMetadata(null, OnCommandChanged));

  /// <summary>Gets the Right handler on <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetNextSlide(DependencyObject element)
  {
    return Read(element, NextSlideProperty);
  }

  /// <summary>Sets the Right handler on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetNextSlide(DependencyObject element, ICommand? value)
  {
    Write(element, NextSlideProperty, value);
  }

  /// <summary>Gets the Left handler on <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetPreviousSlide(DependencyObject element)
  {
    return Read(element, PreviousSlideProperty);
  }

  /// <summary>Sets the Left handler on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetPreviousSlide(DependencyObject element, ICommand? value)
  {
    Write(element, PreviousSlideProperty, value);
  }

  /// <summary>Gets the Ctrl+Down handler on <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetNextLines(DependencyObject element)
  {
    return Read(element, NextLinesProperty);
  }

  /// <summary>Sets the Ctrl+Down handler on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetNextLines(DependencyObject element, ICommand? value)
  {
    Write(element, NextLinesProperty, value);
  }

  /// <summary>Gets the Ctrl+Up handler on <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetPreviousLines(DependencyObject element)
  {
    return Read(element, PreviousLinesProperty);
  }

  /// <summary>Sets the Ctrl+Up handler on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetPreviousLines(DependencyObject element, ICommand? value)
  {
    Write(element, PreviousLinesProperty, value);
  }

  /// <summary>Whether the focused element is an input control that handles these keys itself.</summary>
  /// <param name="focused">Focused</param>
  /// <returns>
  /// The BelongsToTheControl value.
  /// </returns>
  public static bool BelongsToTheControl(IInputElement? focused)
  {
    return focused is TextBoxBase or PasswordBox or ComboBox or Slider;
  }

  private static ICommand? Read(DependencyObject element, DependencyProperty property)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand?)element.GetValue(property);
  }

  private static void Write(DependencyObject element, DependencyProperty property, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(property, value);
  }

  private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
  {
    if (element is not UIElement target)
    {
      return;
    }

    target.PreviewKeyDown -= OnPreviewKeyDown;
    target.PreviewKeyDown += OnPreviewKeyDown;
  }

  private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
  {
    // Holding Left or Right does not repeat the slide step.
    if (sender is not DependencyObject instance || e.IsRepeat && e.Key is Key.Left or Key.Right)
    {
      return;
    }

    if (BelongsToTheControl(Keyboard.FocusedElement))
    {
      return;
    }

    var hasControl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
    if ((Keyboard.Modifiers & ~ModifierKeys.Control) != ModifierKeys.None)
    {
      return;
    }

    var property = e.Key switch
    {
      Key.Right when !hasControl => NextSlideProperty,
      Key.Left when !hasControl => PreviousSlideProperty,
      Key.Down when hasControl => NextLinesProperty,
      Key.Up when hasControl => PreviousLinesProperty,
      _ => null
    };

    if (property is null || instance.GetValue(property) is not ICommand command)
    {
      return;
    }

    if (!command.CanExecute(null))
    {
      return;
    }

    command.Execute(null);
    e.Handled = true;
  }
}
