using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Miletec.Features.Shared.Playback;

/// <summary>
/// The live item's bar, shared by the media screen and the timeline.
/// </summary>
public partial class PlayerBarView : UserControl
{
    public PlayerBarView() => InitializeComponent();

    /// <summary>The position thumb is taken: the bar scrubs until it is let go.</summary>
    private void OnScrubStarted(object sender, DragStartedEventArgs e)
    {
        if (DataContext is PlayerBarViewModel bar) bar.IsScrubbing = true;
    }

    /// <summary>The position thumb is let go: the bar seeks to where it was dropped.</summary>
    private void OnScrubEnded(object sender, DragCompletedEventArgs e)
    {
        if (DataContext is PlayerBarViewModel bar) bar.IsScrubbing = false;
    }
}
