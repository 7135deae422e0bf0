using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Miletec.Core.Abstractions;
using Miletec.Features.Shared.Controls;

namespace Miletec.Features.Shell;

/// <summary>
/// The one app window. It asks the view-model before it closes, unless that question
/// has already been answered or the session is ending, and draws the brand chrome
/// once its native handle exists.
/// </summary>
public partial class ShellWindow : Window
{
    private readonly IWindowChrome _chrome;
    private readonly ShellViewModel _viewModel;

    // Set once the live shell has already been through its own close question, so
    // it is not asked a second time at the window close.
    private bool _closeWithoutAsking;

    public ShellWindow(ShellViewModel viewModel, IWindowChrome chrome)
    {
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));

        InitializeComponent();
        DataContext = viewModel;

        // When the user logs off or the machine shuts down, the window closes
        // without asking.
        if (Application.Current is { } app)
        {
            // The flag is never reset, so once the session starts ending, every later close also
            // skips the question.
            app.SessionEnding += (_, _) => _closeWithoutAsking = true;
        }
    }

    /// <summary>Lets a caller that has already asked close the window without it asking again.</summary>
    public void CloseWithoutAsking() => _closeWithoutAsking = true;

    /// <summary>
    /// When e.Cancel is already set on entry, the view-model is not asked at all.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        // The close is only let through once the view-model agrees.
        if (!_closeWithoutAsking && !e.Cancel && !_viewModel.ConfirmClose())
        {
            // Returning before base.OnClosing means the window's Closing event is not raised for a
            // close the view-model refuses.
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The brand chrome needs the native window handle, which exists from here on.
        if (PresentationSource.FromVisual(this) is HwndSource source)
        {
            // Without an HwndSource here, the chrome is skipped, not applied later.
            BrandChrome.Apply(_chrome, this, source.Handle);
        }
    }
}
