using System.Windows.Controls;

namespace Miletec.Features.Media;

/// <summary>Media management: a tree of categories and the library of the selected one.</summary>
public partial class MediaView : UserControl
{
    /// <summary>Creates the view.</summary>
    public MediaView()
    {
        InitializeComponent();
    }
}
