using System.Windows.Media;
using Miletec.Core.Backgrounds;
using Miletec.Core.Output;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Settings;

/// <summary>
/// Every choice offered to the operator in the panel's sections — the fonts
/// installed on this computer, the weights, the capitalisation and alignment
/// options, the background fits, and the NDI qualities — each as a labelled
/// value, in one place rather than scattered through the view.
/// </summary>
public static class WidgetSettingsOptions
{
    /// <summary>
    /// Every font family safe to offer, from the fonts installed on this
    /// computer — name-sorted, without those
    /// <see cref="WidgetStyle.IsSafeFontFamily"/> rejects, and with each name
    /// once, ignoring case.
    /// </summary>
    public static IReadOnlyList<string> FontFamilies { get; } =
        Fonts.SystemFontFamilies.Select(family => family.Source)
            .Where(WidgetStyle.IsSafeFontFamily)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>
    /// The weights offered, from light to heavy.
    /// </summary>
    public static IReadOnlyList<SettingOption<int>> FontWeights { get; } =
    [
        new(Text.Get("Weight_Thin"), 100),
        new(Text.Get("Weight_Light"), 300),
        new(Text.Get("Weight_Regular"), 400),
        new(Text.Get("Weight_Medium"), 500),
        new(Text.Get("Weight_Semibold"), 600),
        new(Text.Get("Weight_Bold"), 700),
        new(Text.Get("Weight_Black"), 900),
    ];

    /// <summary>
    /// The ways to capitalise a widget's text.
    /// </summary>
    public static IReadOnlyList<SettingOption<TextCapitalization>> Capitalizations { get; } =
    [
        new(Text.Get("Caps_AsWritten"), TextCapitalization.None),
        new(Text.Get("Caps_Upper"), TextCapitalization.Upper),
        new(Text.Get("Caps_Lower"), TextCapitalization.Lower),
        new(Text.Get("Caps_Title"), TextCapitalization.Title),
    ];

    /// <summary>
    /// The ways a background picture can be fitted to a widget.
    /// </summary>
    public static IReadOnlyList<SettingOption<BackgroundFit>> BackgroundFits { get; } =
    [
        new(Text.Get("Fit_Fill"), BackgroundFit.Fill),
        new(Text.Get("Fit_Fit"), BackgroundFit.Fit),
        new(Text.Get("Fit_Crop"), BackgroundFit.Crop),
    ];

    /// <summary>
    /// The NDI qualities a screen can broadcast at, in the order
    /// <see cref="Miletec.Core.Output.NdiQualities"/> lists them, named the way
    /// it names them; Auto gets a translated name.
    /// </summary>
    public static IReadOnlyList<SettingOption<NdiQuality>> NdiQualities { get; } = Miletec.Core.Output.NdiQualities.All
        .Select(quality => new SettingOption<NdiQuality>(
            quality is NdiQuality.Auto ? Text.Get("Screens_NdiAuto")
                : Miletec.Core.Output.NdiQualities.DisplayName(quality), quality))
        .ToList();

    /// <summary>
    /// The ways a widget's text line can be aligned.
    /// </summary>
    public static IReadOnlyList<SettingOption<WidgetTextAlignment>> Alignments { get; } =
    [
        new(Text.Get("Align_Left"), WidgetTextAlignment.Left),
        new(Text.Get("Align_Centre"), WidgetTextAlignment.Center),
        new(Text.Get("Align_Right"), WidgetTextAlignment.Right),
        new(Text.Get("Align_Justify"), WidgetTextAlignment.Justify),
    ];
}
