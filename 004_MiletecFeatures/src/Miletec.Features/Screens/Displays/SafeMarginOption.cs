using System.Globalization;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Screens.Displays;

/// <summary>
/// One row in a screen's safe-margin picker: a choice from
/// <see cref="SafeArea.Choices"/> with the label the operator reads. No margin
/// and the 5% standard are named; the rest show the amount.
/// </summary>
public sealed class SafeMarginOption
{
    private SafeMarginOption(double percent)
    {
        Percent = percent;
        Amount = percent.ToString("0.#", CultureInfo.CurrentCulture);
        if (percent <= 0d)
        {
            Label = Text.Get("Screens_MarginNone");
            return;
        }

        // 5% is the broadcast standard.
        Label = percent.Equals(5d)
            ? Text.Format("Screens_MarginStandard", Amount)
            : Text.Format("Screens_MarginPercent", Amount);
    }

    /// <summary>
    /// Every margin worth offering, in the order the choices are listed.
    /// </summary>
    public static IReadOnlyList<SafeMarginOption> All()
    {
        List<SafeMarginOption> options = [];
        options.AddRange(SafeArea.Choices.Select(percent => new SafeMarginOption(percent)));
        return options;
    }

    /// <summary>
    /// The option standing for <paramref name="percent"/> — the exact choice, or
    /// the nearest when an old file holds something else.
    /// </summary>
    /// <param name="options">The options to search; must not be null.</param>
    /// <param name="percent">The margin to find.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="options"/> is null.
    /// </exception>
    public static SafeMarginOption Nearest(IReadOnlyList<SafeMarginOption> options, double percent)
    {
        ArgumentNullException.ThrowIfNull(options);

        return options.MinBy(option => Math.Abs(option.Percent - percent))
            ?? options[0];
    }

    /// <summary>
    /// How much of each edge the margin keeps clear, in percent.
    /// </summary>
    public double Percent { get; }

    /// <summary>
    /// The amount alone — <c>5</c> — formatted for the current culture, which
    /// the label's translated text places.
    /// </summary>
    public string Amount { get; }

    /// <summary>
    /// What the operator reads — the amount, with a word for no margin and
    /// for the standard.
    /// </summary>
    public string Label { get; }

    /// <inheritdoc/>
    public override string ToString() => Label;
}
