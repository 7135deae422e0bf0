using Miletec.Core.Primitives;

namespace Miletec.Core.Localization;

/// <summary>The ways a UI-language bundle or code can be refused before anything switches.</summary>
public static class UiLanguageErrors
{
    /// <summary>A <see cref="UiLanguage.Code"/> that names no language this build ships.</summary>
    public static Error Unknown { get; } = new("ui.language.unknown", "That language is not one this build ships.");
}

/// <summary>One of the languages Miletec's own text — its window, its toggles, its errors — is written in.</summary>
public sealed record UiLanguage(string Code, string NativeName, string EnglishName)
{
    /// <summary>The language the window is written in when no other bundle matches the machine's settings.</summary>
    public static UiLanguage English { get; } = new("en", "English", "English");

    /// <summary>The UN's six working languages, each in the way its own speakers write it.</summary>
    /// <remarks>
    /// English first because it is the language the strings were written in.
    /// </remarks>
    public static IReadOnlyList<UiLanguage> All { get; } =
    [
        English,
        new("es", "Español", "Spanish"),
        new("fr", "Français", "French"),
        new("ar", "العربية", "Arabic"),
        new("ru", "Русский", "Russian"),
        new("zh", "中文", "Chinese"),
    ];

    /// <summary>The <see cref="UiLanguage"/> for a configured code, or <c>null</c> when no bundle is
    /// shipped for it.</summary>
    public static UiLanguage? Find(string? code)
        => code is null ? null : All.FirstOrDefault(entry => string.Equals(entry.Code, code, StringComparison.Ordinal));

    /// <summary>The name as one line: the language's own name, then its English one. Where the two are
    /// the same, just the one.</summary>
    /// <remarks>
    /// Putting the language's own name next to its English one is what makes the list anyone's to use.
    /// </remarks>
    public string Label => NativeName == EnglishName ? NativeName : $"{NativeName} — {EnglishName}";

    /// <inheritdoc />
    public override string ToString() => Label;
}
