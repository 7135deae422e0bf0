using Miletec.Core.Primitives;
using System;

namespace Miletec.Core.Live;

/// <summary>
/// A private line kept for the stage while an event runs. It holds one piece of text and is drawn
/// only while it is shown.
/// </summary>
public sealed record StageNote(string Text, bool IsShowing)
{
    public static StageNote None { get; } = new(string.Empty, false);

    public const int MaxLength = 240;

    public string Text { get; init; } = Text;

    /// <summary>Whether the note is drawn. Writing one does not show it.</summary>
    public bool IsShowing { get; init; } = IsShowing;

    public bool IsEmpty => Text.Length == 0;

    /// <summary>The line to draw, or nothing when there is nothing to show.</summary>
    public string? Display => IsShowing && !IsEmpty ? Text : null;

    /// <summary>
    /// Keeps the visible text of what was written, with its line breaks made uniform and its ends
    /// trimmed, cut to <see cref="MaxLength"/> characters.
    /// </summary>
    public static string Clean(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        string clean = VisibleText.Lines(text).Replace(Environment.NewLine, "\n", StringComparison.Ordinal).Replace('\r', '\n').Trim();

        return clean.Length > MaxLength ? TextBounds.Cut(clean, MaxLength).TrimEnd() : clean;
    }

    /// <summary>The same note with its text replaced by the cleaned one.</summary>
    public StageNote Written(string? text) => this with { Text = Clean(text) };

    public StageNote Shown() => IsEmpty ? this : this with { IsShowing = true };

    public StageNote Stopped() => this with { IsShowing = false };
}
