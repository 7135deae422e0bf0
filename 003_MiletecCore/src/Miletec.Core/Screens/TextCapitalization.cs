namespace Miletec.Core.Screens;

/// <summary>How a widget cases its text. Stored by name.</summary>
public enum TextCapitalization
{
    /// <summary>As written.</summary>
    None,

    Upper,
    Lower,
    Title,
}
