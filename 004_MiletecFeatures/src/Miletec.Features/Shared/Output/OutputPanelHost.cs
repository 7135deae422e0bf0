using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// Hosts the output panel view for the view model in its data context.
/// One view is kept per view model and created the first time it is wanted,
/// with its data context already set. Whichever host claims it takes it over
/// from the host that held it before.
/// </summary>
public sealed class OutputPanelHost : Decorator
{
    static readonly ConditionalWeakTable<OutputPanelViewModel, OutputPanelView> Views = new();

    public OutputPanelHost()
    {
        Loaded += delegate { Claim(); };
        DataContextChanged += delegate { Claim(); };
    }

    void Claim()
    {
        if (!IsLoaded || DataContext is not OutputPanelViewModel owner)
        {
            return;
        }

        // The table holds its key weakly, so a view lives only as long as its view model, and the
        // factory runs only the first time a view model is asked for.
        var view = Views.GetValue(owner, static viewModel => new OutputPanelView { DataContext = viewModel });

        if (ReferenceEquals(Child, view))
        {
            return;
        }

        if (view.Parent is Decorator parent)
        {
            // An element can have only one parent at a time. Without detaching it from the host
            // that held it, setting Child below would throw.
            parent.Child = null;
        }

        Child = view;
    }
}
