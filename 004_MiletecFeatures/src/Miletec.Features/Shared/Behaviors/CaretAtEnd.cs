/*
 * Moves a TextBox's caret to the end of its text each time the box itself gains keyboard focus,
 * for as long as the attached IsEnabled value is true. Setting the value false removes the focus
 * handler, and elements that are not TextBoxes ignore the property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// Etkinleştirildiğinde TextBox klavye odağını aldığında imleci yazının sonuna taşır.
/// </summary>
public static class CaretAtEnd
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CaretAtEnd),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject element)
    {
        ArgumentNullException.ThrowIfNull(element);
        return (bool)element.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(DependencyObject element, bool value)
    {
        ArgumentNullException.ThrowIfNull(element);
        element.SetValue(IsEnabledProperty, value);
    }

    private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is not TextBox box)
        {
            return;
        }

        // Removing the handler before adding it keeps at most one subscription, even if the value
        // is set to true repeatedly.
        box.GotKeyboardFocus -= OnGotKeyboardFocus;
        if (e.NewValue is true)
        {
            box.GotKeyboardFocus += OnGotKeyboardFocus;
        }
    }

    private static void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // GotKeyboardFocus bubbles up from inner elements, so this check limits the caret move to
        // focus landing on the box itself.
        if (sender is TextBox box && e.NewFocus == box)
        {
            // For the text "abc", the caret index becomes 3, which places it after the last
            // character.
            box.CaretIndex = box.Text.Length;
        }
    }
}
