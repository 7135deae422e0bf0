/*
 * Hosts the song editor view model as a WPF dialog: it becomes the data context, its close request
 * sets the dialog result and closes the window, and its refill event fades the form fields back
 * in. Branded chrome is applied once the native window handle exists, and both event subscriptions
 * are dropped when the window closes.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Miletec.Core.Abstractions;
using Miletec.Features.Shared.Controls;

namespace Miletec.Features.Songs.Editor;

public partial class SongEditorWindow : Window
{
    public SongEditorWindow(SongEditorViewModel viewModel, IWindowChrome chrome)
    {
        _viewModel = viewModel ?? throw new System.ArgumentNullException(nameof(viewModel));
        _chrome = chrome ?? throw new System.ArgumentNullException(nameof(chrome));

        InitializeComponent();

        DataContext = _viewModel;
        _viewModel.CloseRequested += OnCloseRequested;
        _viewModel.Refilled += OnRefilled;
    }

    protected override void OnSourceInitialized(System.EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The window handle only exists from this point on, so the chrome cannot be applied in the
        // constructor.
        if (PresentationSource.FromVisual(this) is HwndSource source)
        {
            BrandChrome.Apply(_chrome, this, source.Handle);
        }
    }

    protected override void OnClosed(System.EventArgs e)
    {
        // The view model's events hold delegates to this window, so unsubscribing stops them from
        // keeping it reachable.
        _viewModel.CloseRequested -= OnCloseRequested;
        _viewModel.Refilled -= OnRefilled;
        base.OnClosed(e);
    }

    private void OnCloseRequested(object? sender, bool accepted)
    {
        // Accepted is true after a successful save and false after Cancel.
        DialogResult = accepted;
        Close();
    }

    /// <summary>
    /// The form was just rewritten wholesale — show that something happened, once,
    /// as a quick fade through the fields.
    /// </summary>
    private void OnRefilled(object? sender, System.EventArgs e)
    {
        // Opacity goes from 0.15 back to 1 over 240 ms, easing out so most of the change happens
        // early.
        FormFields.BeginAnimation(
            OpacityProperty,
            new DoubleAnimation(0.15, 1, new Duration(System.TimeSpan.FromMilliseconds(240)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            });
    }

    private readonly IWindowChrome _chrome;

    private readonly SongEditorViewModel _viewModel;
}
