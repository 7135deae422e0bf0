using System.Windows.Controls;

namespace Miletec.Features.Settings.Account;

/// <summary>
/// The account settings section.
/// </summary>
public partial class AccountSettingsView : UserControl
{
  public AccountSettingsView()
  {
    InitializeComponent();
  }
}
