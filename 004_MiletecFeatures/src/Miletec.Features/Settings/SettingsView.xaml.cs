using System.Windows.Controls;

namespace Miletec.Features.Settings;

/// <summary>
/// The Settings screen.
/// </summary>
public partial class SettingsView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="SettingsView" /> class.</summary>
    public SettingsView()
    {
        InitializeComponent();
    }
}
