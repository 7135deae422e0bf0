namespace Miletec.Core.Screens;

/// <summary>Every kind a widget can be. Stored by name.</summary>
public enum WidgetKind
{
    CurrentSlide,
    NextSlide,
    TwoLineLyrics,
    CurrentVerse,
    NextVerse,
    VerseReference,
    CurrentTime,
    CountdownTimer,
    AlertMessage,
    Camera,
    Media,
    NdiOutput,
}
