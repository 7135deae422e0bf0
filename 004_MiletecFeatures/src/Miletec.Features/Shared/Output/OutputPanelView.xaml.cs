/*
 * Code-behind for the output panel; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Miletec.Features.Shared.Output;

public partial class OutputPanelView : UserControl
{
    public OutputPanelView() => InitializeComponent();
}
