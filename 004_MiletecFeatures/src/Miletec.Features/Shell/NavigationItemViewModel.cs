/*
 * Holds one sidebar entry: a key, title, glyph and select command, all checked and fixed at
 * construction, plus an IsActive flag that raises change notifications so the view can mark the
 * current entry.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Miletec.Features.Shell;

/// <summary>A section of the app in the sidebar.</summary>
public sealed partial class NavigationItemViewModel : ObservableObject
{
    public NavigationItemViewModel(string key, string title, ICommand selectCommand, string glyph = "")
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentException.ThrowIfNullOrWhiteSpace(title);

        Key = key;
        Title = title;
        SelectCommand = selectCommand ?? throw new ArgumentNullException(nameof(selectCommand));
        // A null glyph is stored as empty, so HasGlyph reads false instead of failing on null.
        Glyph = glyph ?? string.Empty;
    }

    public string Glyph { get; }
    public bool HasGlyph => Glyph.Length > 0;

    public string Key { get; }
    public string Title { get; }
    public ICommand SelectCommand { get; }

    [ObservableProperty]
    public partial bool IsActive { get; set; }

    public override string ToString() => Title;
}
