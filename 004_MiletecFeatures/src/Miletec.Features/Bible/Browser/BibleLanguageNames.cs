using System;

using Miletec.Core.Bible;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Bible.Browser;

/// <summary>The user-facing name of a Bible translation's language.</summary>
/// <remarks>
///     The imported catalogue carries the major languages themselves, in English. Those names are
///     all translated via <see cref="Text" />; anything else falls through unchanged, which is why
///     adding a translation never requires touching this file.
/// </remarks>
internal static class BibleLanguageNames
{
    /// <summary>Returns <paramref name="translation" />'s language, in the chosen UI language.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="translation" /> is <see langword="null" />.</exception>
    public static string For(BibleTranslation translation)
    {
        ArgumentNullException.ThrowIfNull(translation);

        return translation.Language switch
        {
            "Tamil" => Text.Get("BibleLanguage_Tamil"),
            "Hindi" => Text.Get("BibleLanguage_Hindi"),
            "Telugu" => Text.Get("BibleLanguage_Telugu"),
            "Malayalam" => Text.Get("BibleLanguage_Malayalam"),
            _ => translation.Language,
        };
    }
}
