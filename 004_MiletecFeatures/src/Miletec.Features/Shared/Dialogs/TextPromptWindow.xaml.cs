using System.Windows;

using System.Windows.Controls;

using System.Windows.Interop;

using Miletec.Core.Abstractions;

using Miletec.Features.Shared.Controls;



namespace Miletec.Features.Shared.Dialogs;



/// <summary>

/// The shared one-line text entry: a caption, a box for the value and a Save and a Cancel.

/// <see cref="DialogResult"/> is true when Save went through and not in any other way the

/// window can close.

/// </summary>

public partial class TextPromptWindow : Window

{

    private readonly IWindowChrome _chrome;

    private readonly TextPromptViewModel _viewModel;



    public TextPromptWindow(TextPromptViewModel viewModel, IWindowChrome chrome)

    {

        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));



        InitializeComponent();

        DataContext = _viewModel;

        _viewModel.CloseRequested += OnCloseRequested;



        // Sizing is settled once here, because IsMultiline cannot change after construction.
        if (_viewModel.IsMultiline)

        {

            // Several lines of text want a box that can be seen to be a box.

            Width = 520;

            ValueBox.TextWrapping = TextWrapping.Wrap;

            // Between 160 and 360 tall. Beyond that the text scrolls rather than growing the box.
            ValueBox.MinHeight = 160;

            ValueBox.MaxHeight = 360;

            ValueBox.VerticalContentAlignment = VerticalAlignment.Top;

            ValueBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        }

    }



    protected override void OnSourceInitialized(EventArgs e)

    {

        base.OnSourceInitialized(e);

        if (PresentationSource.FromVisual(this) is HwndSource source)

        {

            // Applied once the handle exists, as in the confirm dialog.
            BrandChrome.Apply(_chrome, this, source.Handle);

        }

    }



    protected override void OnClosed(EventArgs e)

    {

        _viewModel.CloseRequested -= OnCloseRequested;

        base.OnClosed(e);

    }



    private void OnCloseRequested(object sender, bool accepted)

    {

        // True arrives only from Save and false from Cancel. Any other way of closing leaves
        // ShowDialog returning something other than true.
        DialogResult = accepted;

        Close();

    }

}
