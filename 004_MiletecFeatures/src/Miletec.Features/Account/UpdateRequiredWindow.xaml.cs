using System.Windows;
using System.Windows.Interop;
using Miletec.Core.Abstractions;
using Miletec.Features.Shared.Controls;

namespace Miletec.Features.Account;

/// <summary>
/// The blocking update window, shown when this install has to be updated before it can be used.
/// </summary>
public partial class UpdateRequiredWindow : Window
{
    private readonly IWindowChrome _chrome;

    public UpdateRequiredWindow(UpdateRequiredViewModel model, IWindowChrome chrome)
    {
        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));
        InitializeComponent();
        DataContext = model ?? throw new ArgumentNullException(nameof(model));
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        if (PresentationSource.FromVisual(this) is HwndSource source)
        {
            BrandChrome.Apply(_chrome, this, source.Handle);
        }
    }
}
