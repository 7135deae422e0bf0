using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Localization;
using Miletec.Core.Localization;

namespace Miletec.Infrastructure;

/// <summary>
/// The files the phone page serves, read once from resources embedded in this
/// assembly: a fixed set of named assets, and one string table per supported UI
/// language.
/// </summary>
/// <remarks>
/// Lookups use the ordinal comparer.
/// </remarks>
internal static class EmbeddedAssets
{
    public const string StringsJsonPath = "/strings.json";

    /// <summary>Returns the embedded asset with that name, or null when there is none.</summary>
    public static EmbeddedAsset? FindAsset(string name) =>
        name is not null && Assets.TryGetValue(name, out EmbeddedAsset asset) ? asset : null;

    /// <summary>The language's string table; falls back to English for a language without one.</summary>
    public static EmbeddedAsset ForLanguage(UiLanguage language)
    {
        ArgumentNullException.ThrowIfNull(language);
        // The fallback throws KeyNotFoundException if English is not in UiLanguage.All.
        return UiStrings.TryGetValue(language.Code, out EmbeddedAsset table)
            ? table
            : UiStrings[UiLanguage.English.Code];
    }

    /// <summary>
    /// Both dictionaries call this from static initializers. A missing resource therefore surfaces
    /// as a TypeInitializationException on first use of the class.
    /// </summary>
    private static EmbeddedAsset LoadAsset(string fileName, string contentType)
    {
        using Stream stream = typeof(EmbeddedAssets).Assembly.GetManifestResourceStream(StringTable.GetString220() + fileName)
            ?? throw new InvalidOperationException(StringTable.GetString221() + fileName + StringTable.GetString222());
        using MemoryStream buffer = new();
        stream.CopyTo(buffer);
        return new EmbeddedAsset(buffer.ToArray(), contentType);
    }

    private static readonly Dictionary<string, EmbeddedAsset> Assets = new(StringComparer.Ordinal)
    {
        [StringTable.GetString223()] = LoadAsset(StringTable.GetString224(), StringTable.GetString225()),
        [StringTable.GetString226()] = LoadAsset(StringTable.GetString227(), StringTable.GetString228()),
        [StringTable.GetString229()] = LoadAsset(StringTable.GetString230(), StringTable.GetString231()),
    };

    /// <summary>
    /// Every language in UiLanguage.All needs a "phone-strings.&lt;code&gt;.json" resource.
    /// Duplicate codes make ToDictionary throw.
    /// </summary>
    private static readonly Dictionary<string, EmbeddedAsset> UiStrings = UiLanguage.All.ToDictionary(
        language => language.Code,
        language => LoadAsset("phone-strings." + language.Code + ".json", "application/json; charset=utf-8"),
        StringComparer.Ordinal);

    /// <summary>One embedded file with its media type.</summary>
    public readonly record struct EmbeddedAsset(byte[] Content, string ContentType);
}
