using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Workspace;

namespace Miletec.Features.Settings;

/// <summary>
/// One group in the Settings screen's list: a stable key, the translated title its row
/// announces, and the setting group the screen puts beside it when opened.
/// </summary>
public sealed partial class SettingsGroupViewModel : ObservableObject
{
    /// <summary>Initializes a new instance of the <see cref="SettingsGroupViewModel" /> class.</summary>
    /// <param name="key">The stable key — part of the automation id, so it does not change with the language.</param>
    /// <param name="title">The translated title the list row announces.</param>
    /// <param name="content">The setting group this registration puts beside the list when it is open.</param>
    /// <param name="glyph">Its optional decorative visual cue, omitted when null.</param>
    public SettingsGroupViewModel(string key, string title, ISettingsGroup content, string? glyph = null)
    {
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Title = title ?? throw new ArgumentNullException(nameof(title));
        Content = content ?? throw new ArgumentNullException(nameof(content));
        Glyph = WorkspaceGlyph.Checked(glyph);
    }

    /// <summary>
    /// The group's visual cue on its row (a vector glyph). It decorates the translated title,
    /// which carries the whole meaning — it is <c>null</c> when none was given.
    /// </summary>
    public string? Glyph { get; }

    /// <summary>
    /// The stable key.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// The translated title the list row announces.
    /// </summary>
    public string Title { get; }

    /// <summary>The setting group the right half of the screen shows while this group is open.</summary>
    public ISettingsGroup Content { get; }

    /// <summary>
    /// The automation id: stable across languages, <c>settings-</c> plus the key.
    /// </summary>
    public string AutomationId => "settings-" + Key;

    /// <summary>
    /// The row's name for the UI Automation name field: the translated title.
    /// </summary>
    public override string ToString() => Title;

    /// <summary>
    /// Whether this group is the one open beside the list.
    /// </summary>
    [ObservableProperty]
    private bool _isActive;
}
