using System.Windows.Controls;

namespace Miletec.Features.Settings.SignIn;

/// <summary>
/// The Settings sign-in screen.
/// </summary>
public partial class SignInSettingsView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="SignInSettingsView" /> class.</summary>
    public SignInSettingsView()
    {
        InitializeComponent();
    }
}
