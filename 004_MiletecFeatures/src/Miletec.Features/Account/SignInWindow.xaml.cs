using System.Windows;
using System.Windows.Interop;
using Miletec.Core.Abstractions;
using Miletec.Features.Shared.Behaviors;
using Miletec.Features.Shared.Controls;

namespace Miletec.Features.Account;

/// <summary>The account sign-in and device-release window.</summary>
public partial class SignInWindow : Window
{
    private readonly IWindowChrome _chrome;

    /// <summary>
    /// The constructor resolved by the generic host. The control the password is
    /// bound through is created here, after the components, since the view model needs it.
    /// </summary>
    public SignInWindow(SignInViewModel viewModel, IWindowChrome chrome)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));

        InitializeComponent();

        DataContext = viewModel;
        viewModel.UsePasswordField(new PasswordBoxField(PasswordInput));

        viewModel.SignedIn += OnSignedIn;
        Closed += (_, _) =>
        {
            viewModel.SignedIn -= OnSignedIn;
            viewModel.Forget();
        };
    }

    /// <summary>Applies the brand chrome once a native window exists.</summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        if (PresentationSource.FromVisual(this) is HwndSource source)
        {
            BrandChrome.Apply(_chrome, this, source.Handle);
        }
    }

    private void OnSignedIn(object? sender, EventArgs e)
        => DialogResult = true;
}
