using System.Windows.Controls;

namespace Miletec.Features.Backgrounds;

/// <summary>The background library: categories on the left, the selected category's media on the right.</summary>
public partial class BackgroundsView : UserControl
{
    public BackgroundsView()
    {
        InitializeComponent();
    }
}
