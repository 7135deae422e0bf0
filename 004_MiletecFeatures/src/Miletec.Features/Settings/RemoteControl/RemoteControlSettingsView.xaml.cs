namespace Miletec.Features.Settings.RemoteControl;

using System.Windows.Controls;

/// <summary>
/// The "Remote control" settings section. Code-behind is limited to XAML initialization.
/// </summary>
public partial class RemoteControlSettingsView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteControlSettingsView"/> class.
    /// </summary>
    public RemoteControlSettingsView() => this.InitializeComponent();
}
