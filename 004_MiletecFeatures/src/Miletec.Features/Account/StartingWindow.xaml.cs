using System.Windows;

namespace Miletec.Features.Account;

/// <summary>The window shown while the application is starting.</summary>
public partial class StartingWindow : Window
{
    public StartingWindow()
        => InitializeComponent();
}
