namespace Miletec.Core.Abstractions;

/// <summary>Reads what the user copied.</summary>
public interface IClipboard
{
    /// <summary>The text on the clipboard, cut at the length; null when there is none.</summary>
    string? ReadText(int maxLength);
}
