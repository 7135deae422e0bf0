using System.Windows.Controls;

namespace Miletec.Features.Welcome;

/// <summary>
/// A building's front door — kept light, so it paints before the library
/// behind it is read.
///
/// This view asks the platform only what it is built to tell: the church's
/// name as the building records it, and the clock. A name the
/// building has never set down simply does not appear — that is still
/// the page, and it is also how a building that stated it will not
/// tell it appears, after a restart.
/// </summary>
public partial class WelcomeView : UserControl
{
    /// <summary>
    /// Builds the view.
    ///
    /// It raises nothing in its constructor:
    /// the work begins when the host shows the view.
    /// </summary>
    public WelcomeView() => InitializeComponent();
}
