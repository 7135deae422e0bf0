/*
 * Builds a fresh view model and window for each request and owns the window by the main window
 * when there is one. It then blocks in ShowDialog until the window closes. Confirm and RequestText
 * turn the result into a bool or the accepted text, and Alert discards it.
 */
using System.Windows;

using Miletec.Core.Abstractions;



namespace Miletec.Features.Shared.Dialogs;



/// <summary>

/// Shows the shared dialogs at the window the user is working in.

/// </summary>

public sealed class DialogService : IDialogService

{

    private readonly IWindowChrome _chrome;



    public DialogService(IWindowChrome chrome)

    {

        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));

    }



    public bool Confirm(string title, string message, string confirmLabel)

    {

        var viewModel = new ConfirmViewModel(title, message, confirmLabel);

        // Owner is null when there is no current application or no main window, and the dialog
        // then opens unowned.
        var window = new ConfirmWindow(viewModel, _chrome) { Owner = Application.Current?.MainWindow };

        return window.ShowDialog() == true;

    }



    public void Alert(string title, string message)

    {

        var viewModel = new ConfirmViewModel(title, message, "OK", isAcknowledgement: true);

        var window = new ConfirmWindow(viewModel, _chrome) { Owner = Application.Current?.MainWindow };

        window.ShowDialog();

    }



    public string RequestText(string title, string label, string saveLabel, string initialValue = null, int maxLength = 200)

    {

        var viewModel = new TextPromptViewModel(title, label, saveLabel, initialValue, maxLength);

        var window = new TextPromptWindow(viewModel, _chrome) { Owner = Application.Current?.MainWindow };

        // Only a close through Save gives true here; Cancel or any other close returns null rather
        // than the typed text.
        return window.ShowDialog() == true ? viewModel.AcceptedValue : null;

    }

}
