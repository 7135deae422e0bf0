/*
 * Code-behind that only loads the song screen's XAML layout.
 */
using System.Windows.Controls;

namespace Miletec.Features.Songs;

/// <summary>곡 화면.</summary>
public partial class SongsView : UserControl
{
    public SongsView()
    {
        InitializeComponent();
    }
}
