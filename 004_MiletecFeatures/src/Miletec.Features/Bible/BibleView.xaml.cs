/*
 * Code-behind for the Bible workspace view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Miletec.Features.Bible;

/// <summary>The Bible workspace's view.</summary>
public partial class BibleView : UserControl
{
    public BibleView()
    {
        InitializeComponent();
    }
}
