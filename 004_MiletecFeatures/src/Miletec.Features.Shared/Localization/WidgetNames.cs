/*
 * Turns widget kinds and groups into words in the current UI language through Text.Get, and falls
 * back to WidgetCatalog's names and sample text for kinds that have no entry here. Sample reuses
 * Name for camera and media widgets, and it builds the two-line samples with Lines.
 */
using Miletec.Core.Screens;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// How a widget is WORDED, in the profile's chosen language. Core says what
/// a widget is; the wording lives here.
/// </summary>
public static class WidgetNames
{
    /// <summary>
    /// Each listed kind looks up its own resource key. Because Text.Get returns [Key] for a missing
    /// key and never null, a listed kind with no wording shows that placeholder rather than the
    /// catalog name. Only unlisted kinds reach WidgetCatalog.DisplayName.
    /// </summary>
    public static string Name(WidgetKind kind) => kind switch
    {
        WidgetKind.CurrentSlide => Text.Get("Widget_CurrentSlide"),
        WidgetKind.NextSlide => Text.Get("Widget_NextSlide"),
        WidgetKind.TwoLineLyrics => Text.Get("Widget_TwoLineLyrics"),
        WidgetKind.CurrentTime => Text.Get("Widget_CurrentTime"),
        WidgetKind.CountdownTimer => Text.Get("Widget_Countdown"),
        WidgetKind.AlertMessage => Text.Get("Stage_Title"),
        WidgetKind.Camera => Text.Get("Widget_Camera"),
        WidgetKind.NdiOutput => Text.Get("Widget_NdiOutput"),
        WidgetKind.CurrentVerse => Text.Get("Widget_CurrentVerse"),
        WidgetKind.NextVerse => Text.Get("Widget_NextVerse"),
        WidgetKind.VerseReference => Text.Get("Widget_VerseReference"),
        WidgetKind.Media => Text.Get("Widget_Media"),
        _ => WidgetCatalog.DisplayName(kind),
    };

    /// <summary>
    /// The text a widget takes when nothing is live to draw there.
    /// </summary>
    public static string? Sample(WidgetKind kind) => kind switch
    {
        WidgetKind.CurrentSlide => Lines(
            Text.Get("Widget_SampleSlide1"), Text.Get("Widget_SampleSlide2")),
        WidgetKind.NextSlide => Text.Get("Widget_SampleNextSlide"),
        WidgetKind.TwoLineLyrics => Lines(
            Text.Get("Widget_SampleLyric1"), Text.Get("Widget_SampleLyric2")),
        WidgetKind.AlertMessage => Text.Get("Widget_SampleNote"),
        WidgetKind.Camera => Name(kind),
        WidgetKind.Media => Name(kind),
        WidgetKind.CurrentVerse => Lines(
            Text.Get("Widget_SampleVerse1"), Text.Get("Widget_SampleVerse2")),
        WidgetKind.NextVerse => Text.Get("Widget_SampleNextVerse"),
        _ => WidgetCatalog.SampleText(kind),
    };

    /// <summary>
    /// Any group value other than Songs, Bible or Media gets the common-group wording, so this
    /// never falls through to a core name.
    /// </summary>
    public static string Group(WidgetGroup group) => group switch
    {
        WidgetGroup.Songs => Text.Get("Widget_GroupSongs"),
        WidgetGroup.Bible => Text.Get("Widget_GroupBible"),
        WidgetGroup.Media => Text.Get("Widget_GroupMedia"),
        _ => Text.Get("Widget_GroupCommon"),
    };

    /// <summary>
    /// Joins with a bare "\n" rather than Environment.NewLine, giving one line break between the
    /// two sample lines.
    /// </summary>
    private static string Lines(string first, string second) => first + "\n" + second;
}
