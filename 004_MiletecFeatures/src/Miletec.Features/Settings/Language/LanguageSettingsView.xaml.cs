namespace Miletec.Features.Settings.Language;

using System.Windows.Controls;

/// <summary>
/// The "Language" settings section. Code-behind is limited to XAML initialization.
/// </summary>
public partial class LanguageSettingsView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageSettingsView"/> class.
    /// </summary>
    public LanguageSettingsView() => this.InitializeComponent();
}
