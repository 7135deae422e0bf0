namespace Miletec.Features.Shared.Dialogs;

/// <summary>
/// Dialog interactions: confirmations, message alerts, and text input.
/// </summary>
public interface IDialogService
{
    /// <summary>Displays a confirmation dialog and returns whether the user approved the action.</summary>
    bool Confirm(string title, string message, string confirmLabel);

    /// <summary>Displays an alert dialog with the given title and message.</summary>
    void Alert(string title, string message);

    /// <summary>
    /// Presents a text input dialog; returns the entered text or null if the user cancels.
    /// </summary>
    string RequestText(
        string title,
        string label,
        string saveLabel,
        string? initialValue = null,
        int    maxLength    = 200);
}
