/*
 * Code-behind that only loads the Screens control's XAML-defined layout at construction.
 */
using System.Windows.Controls;

namespace Miletec.Features.Screens;

public partial class ScreensView : UserControl
{
    public ScreensView()
    {
        InitializeComponent();
    }
}
