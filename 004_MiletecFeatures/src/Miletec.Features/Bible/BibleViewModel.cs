/*
 * Holds the browser and output panel that make up the Bible workspace; both are set once in the
 * constructor and never change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Features.Bible.Browser;
using Miletec.Features.Shared.Output;

namespace Miletec.Features.Bible;

/// <summary>The Bible workspace — the library browser and the shared output panel.</summary>
public sealed class BibleViewModel : ObservableObject
{
    public BibleViewModel(BibleBrowserViewModel browser, OutputPanelViewModel output)
    {
        // Null parts fail at construction rather than on first use.
        Browser = browser ?? throw new ArgumentNullException(nameof(browser));
        Output = output ?? throw new ArgumentNullException(nameof(output));
    }

    public BibleBrowserViewModel Browser { get; }

    public OutputPanelViewModel Output { get; }
}
