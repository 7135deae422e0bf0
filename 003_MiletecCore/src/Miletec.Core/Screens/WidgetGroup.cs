namespace Miletec.Core.Screens;

/// <summary>The editor tab a widget kind belongs to.</summary>
public enum WidgetGroup
{
    /// <summary>
    /// Values run 0 to 3 in declared order, so reordering renumbers them.
    /// </summary>
    Common,
    Songs,
    Bible,
    Media,
}
