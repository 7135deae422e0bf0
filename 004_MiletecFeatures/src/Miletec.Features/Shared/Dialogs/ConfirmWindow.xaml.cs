/*
 * Hosts a ConfirmViewModel as a modal dialog. The view model's CloseRequested event sets
 * DialogResult and closes the window, and once the native handle exists the chrome is styled
 * through BrandChrome. The handler is attached in the constructor and detached in OnClosed.
 */
using System.Windows;

using System.Windows.Interop;

using Miletec.Core.Abstractions;

using Miletec.Features.Shared.Controls;



namespace Miletec.Features.Shared.Dialogs;



/// <summary>

/// The shared yes-or-no dialog. <see cref="DialogResult"/> is true for the preferred action.

/// </summary>

public partial class ConfirmWindow : Window

{

    private readonly IWindowChrome _chrome;

    private readonly ConfirmViewModel _viewModel;



    public ConfirmWindow(ConfirmViewModel viewModel, IWindowChrome chrome)

    {

        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));



        InitializeComponent();

        DataContext = _viewModel;

        _viewModel.CloseRequested += OnCloseRequested;

    }



    protected override void OnSourceInitialized(EventArgs e)

    {

        base.OnSourceInitialized(e);

        if (PresentationSource.FromVisual(this) is HwndSource source)

        {

            BrandChrome.Apply(_chrome, this, source.Handle);

        }

    }



    protected override void OnClosed(EventArgs e)

    {

        // Detaching here stops a view model that outlives the window from calling Close on a
        // window that is already closed.
        _viewModel.CloseRequested -= OnCloseRequested;

        base.OnClosed(e);

    }



    private void OnCloseRequested(object sender, bool confirmed)

    {

        DialogResult = confirmed;

        Close();

    }

}
