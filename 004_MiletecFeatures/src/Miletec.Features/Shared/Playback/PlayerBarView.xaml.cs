using System.Windows.Controls;

namespace Miletec.Features.Shared.Playback;

/// <summary>
/// The live item's bar, shared by the media screen and the timeline.
/// </summary>
public partial class PlayerBarView : UserControl
{
    public PlayerBarView() => InitializeComponent();
}
