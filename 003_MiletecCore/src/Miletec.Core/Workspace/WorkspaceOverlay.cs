namespace Miletec.Core.Workspace;

/// <summary>
/// One overlay on the Workspace: a panel that opens over the main area without replacing it,
/// as opposed to a <see cref="WorkspaceSection"/>, which takes the main area's place.
/// </summary>
public sealed class WorkspaceOverlay
{
    private readonly string _glyph;

    /// <summary>
    /// An SF Symbols codepoint, or empty. Checked at construction; see <see cref="WorkspaceGlyph"/>.
    /// </summary>
    public string Glyph => _glyph;

    /// <summary>A stable identifier. Required, and never dependent on list position.</summary>
    public string Key { get; }

    /// <summary>The label on the rail button and the overlay's heading.</summary>
    public string Title { get; }

    /// <summary>Explicit rail order; <see cref="WorkspaceSections.InDisplayOrder(System.Collections.Generic.IEnumerable{WorkspaceOverlay})"/>
    /// orders overlays as their own group.</summary>
    public int Order { get; }

    /// <summary>
    /// Builds the overlay's view model. A <c>Func</c>, not an instance, so each caller can build a
    /// fresh view model rather than share one.
    /// </summary>
    public Func<object> CreateViewModel { get; }

    public WorkspaceOverlay(string key, string title, int order, Func<object> createViewModel, string? glyph = null)
    {
        System.ArgumentException.ThrowIfNullOrWhiteSpace(key);
        System.ArgumentException.ThrowIfNullOrWhiteSpace(title);
        System.ArgumentNullException.ThrowIfNull(createViewModel);

        Key = key;
        Title = title;
        Order = order;
        CreateViewModel = createViewModel;
        _glyph = WorkspaceGlyph.Checked(glyph, nameof(glyph));
    }
}
