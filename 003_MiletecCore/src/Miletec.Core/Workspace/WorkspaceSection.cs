namespace Miletec.Core.Workspace;

/// <summary>One section of the Workspace rail: a place to work that takes over the main area.</summary>
public sealed class WorkspaceSection
{
    private readonly string _glyph;

    /// <summary>An SF Symbols codepoint, or empty. Checked at construction; see
    /// <see cref="WorkspaceGlyph"/>.</summary>
    public string Glyph => _glyph;

    /// <summary>A stable identifier. Required.</summary>
    public string Key { get; }

    /// <summary>The label shown on the workspace rail.</summary>
    public string Title { get; }

    /// <summary>Explicit rail order.</summary>
    public int Order { get; }

    /// <summary>Whether this section asks to be the default section.</summary>
    public bool IsDefault { get; }

    /// <summary>
    /// Builds the section's view model. This is a <c>Func</c>, not an instance, so each caller can
    /// build a fresh view model rather than share one.
    /// </summary>
    public Func<object> CreateViewModel { get; }

    public WorkspaceSection(
        string key,
        string title,
        int order,
        Func<object> createViewModel,
        bool isDefault = false,
        string? glyph = null)
    {
        System.ArgumentException.ThrowIfNullOrWhiteSpace(key);
        System.ArgumentException.ThrowIfNullOrWhiteSpace(title);
        System.ArgumentNullException.ThrowIfNull(createViewModel);

        Key = key;
        Title = title;
        Order = order;
        CreateViewModel = createViewModel;
        IsDefault = isDefault;
        _glyph = WorkspaceGlyph.Checked(glyph, nameof(glyph));
    }
}

/// <summary>
/// Ordering, uniqueness checks and default selection for the workspace rail's sections and overlays.
/// </summary>
public static class WorkspaceSections
{
    /// <summary>Validates key uniqueness and returns the sections in presentation order (Order
    /// ascending, then Title, ordinal, for a stable tie-break).</summary>
    public static IReadOnlyList<WorkspaceSection> InDisplayOrder(IEnumerable<WorkspaceSection> sections)
    {
        ArgumentNullException.ThrowIfNull(sections);

        var ordered = sections.OrderBy(static s => s.Order).ThenBy(static s => s.Title, StringComparer.Ordinal).ToList();

        var duplicateKey = ordered.GroupBy(static s => s.Key, StringComparer.Ordinal).FirstOrDefault(static g => g.Count() > 1)?.Key;
        if (duplicateKey is not null)
        {
            throw new InvalidOperationException(
                $"WorkspaceSection key \"{duplicateKey}\" is declared more than once.");
        }

        return ordered;
    }

    /// <summary>Same contract as <see cref="InDisplayOrder(IEnumerable{WorkspaceSection})"/>, for the
    /// overlay group. Duplicate keys are checked within this group only, so a section key and an
    /// overlay key sharing a string is not a duplicate.</summary>
    public static IReadOnlyList<WorkspaceOverlay> InDisplayOrder(IEnumerable<WorkspaceOverlay> overlays)
    {
        ArgumentNullException.ThrowIfNull(overlays);

        var ordered = overlays.OrderBy(static o => o.Order).ThenBy(static o => o.Title, StringComparer.Ordinal).ToList();

        var duplicateKey = ordered.GroupBy(static o => o.Key, StringComparer.Ordinal).FirstOrDefault(static g => g.Count() > 1)?.Key;
        if (duplicateKey is not null)
        {
            throw new InvalidOperationException(
                $"WorkspaceOverlay key \"{duplicateKey}\" is declared more than once.");
        }

        return ordered;
    }

    /// <summary>The default section: the first that asserts <see cref="WorkspaceSection.IsDefault"/>,
    /// else the first section in the list, or null when the list is empty.</summary>
    public static WorkspaceSection? Default(IReadOnlyList<WorkspaceSection> orderedSections)
    {
        ArgumentNullException.ThrowIfNull(orderedSections);

        foreach (var section in orderedSections)
        {
            if (section.IsDefault)
            {
                return section;
            }
        }

        return orderedSections.Count > 0 ? orderedSections[0] : null;
    }
}
