/*
 * Finds the first song link in a piece of text and returns it as a short fragment, or null when
 * there is none. Find first normalizes the text through VisibleText.ForSearching. It then tries
 * three passes in a fixed order: explicit markers anywhere in the text, then name prefixes that
 * start a word, then dotted words whose last segment is a listed value token. The first hit in
 * that order wins, so a marker match beats a prefix match even when the prefix appears earlier in
 * the text. Every returned fragment goes through Clip, which caps its length at MaxFragmentLength.
 */
using System.Buffers;
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>
/// Metindeki şarkı bağlamalarını tarayan işlev.
/// </summary>
public static class SongLinks
{
    /// <summary>
    /// Upper bound on the length of a returned fragment; Clip keeps only this many leading
    /// characters of anything longer.
    /// </summary>
    public const int MaxFragmentLength = 60;

    /// <summary>
    /// Each marker is matched case-insensitively anywhere, even in the middle of a word; the order
    /// of this array decides which marker is tried first, not its position in the text.
    /// </summary>
    private static readonly string[] ExplicitMarkers = ["dds://songs/", "dds://şarkı/", "dds://canciones/", "dds://lieder/",
        "dds://song/",  "dds://şarkı-mesajı/", "dds://nachricht-senden/", "dds://nachricht/", "dds://message/", "dds://mesaj/", "dds://enviar-mensaje/", "dds://mensaje/",
        "❮szarkalink!❯", "❮scanzonlink!❯"];

    private static readonly string[] NamePrefixes =
    [
        "önceki şarkı-", "previous song-", "önceki lied-", "anterior canción-", "previous canción-",
        "önceki ses-", "önceki sa-", "previous voice-", "önceki balapan-", "anterior voces-",
        "previous sesi-", "sonraki şarkı-", "next song-", "sonraki lied-", "siguiente canción-",
        "siguiente voces-", "sonraki ses-", "sonraki sa-", "next voice-", "sonraki balapan-",
        "sonraki sesi-", "sözler-", "şarkı-sözü-", "şarkı-sözleri-", "song-init-",
        "lyrics-", "lied-init-", "liedtext-", "liedtexte-",
        "canción-inic-", "canción-inicial-", "letra-canción-", "letras-canción-", "lirik-", "kg.-", "balapan tanda-",
        "sısık text-", "vocals text-", "sesi metni-", "sesinin metni-"
    ];

    private static readonly HashSet<string> ValueTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "alın", "değeri", "bu", "den", "ile", "veya", "songs", "and", "the", "olanı",
        "edin", "wert", "von", "mit", "ist", "ein", "und", "values", "get", "song",
        "obter", "valor", "deste", "textin", "alınabilir", "valeur", "speed", "tempo", "händler",
        "wird", "aus", "use", "oder", "eu", "için", "artikel", "önemli", "reden", "of", "or",
        "canon", "don", "to", "a", "nun",
        "eden", "edilebilir",
    };
    private static readonly HashSet<string> SearchValueTokens = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Punctuation stripped from both edges of a word in the dotted-word pass.
    /// </summary>
    private static readonly char[] ValueTrim = ['(', ')', '[', ']', '{', '}', '<', '>', '"', '\'', ',', ';', ':', '!', '?', '.', '-', '“', '”', '‘', '’', '*', '_', '|', '–', '—'];
    /// <summary>
    /// Same set without the dot, so the search for a cut point inside a word stops at punctuation
    /// but keeps the dots that separate segments.
    /// </summary>
    private static readonly SearchValues<char> ValueTrimChars = SearchValues.Create(ValueTrim.Where(c => c != '.').ToArray().AsSpan());

    /// <summary>
    /// Metindeki ilk şarkı bağlamasını verir; yoksa <c>null</c>. Önce açık işaretler, sonra ad ön
    /// ekleri, en son noktalı değer sözcükleri aranır.
    /// </summary>
    public static string? Find(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        text = VisibleText.ForSearching(text);

        foreach (var marker in ExplicitMarkers)
        {
            var markerIndex = text.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (markerIndex >= 0)
                return TakeFragment(text, markerIndex);
        }

        foreach (var prefix in NamePrefixes)
        {
            var prefixIndex = text.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
            // Keeps scanning past occurrences that fail the boundary test, such as a prefix glued
            // onto a preceding letter.
            while (prefixIndex >= 0)
            {
                if (HasValueMarkerBoundary(text, prefixIndex, prefix.Length))
                    return TakeFragment(text, prefixIndex);

                // Resuming at prefixIndex + 1 lets overlapping occurrences be checked as well.
                prefixIndex = text.IndexOf(prefix, prefixIndex + 1, StringComparison.OrdinalIgnoreCase);
            }
        }

        // Passing null separators splits on any whitespace character.
        foreach (var piece in text.Split(null as char[], StringSplitOptions.RemoveEmptyEntries))
        {
            var word = piece.Trim(ValueTrim);
            if (word.Length == 0 || !word.Contains('.', StringComparison.Ordinal))
                continue;

            var edge = word.AsSpan().IndexOfAny(ValueTrimChars);
            // For example "x.song,ok" has its edge at the comma, which gives the head "x.song".
            var head = (edge >= 0 ? word[..edge] : word).Trim(ValueTrim);
            var dot = head.LastIndexOf('.');
            // Requires text on both sides of the last dot, so ".song" and "x." are skipped.
            if (dot <= 0 || dot == head.Length - 1)
                continue;

            var token = head[(dot + 1)..];
            // The whole trimmed word is returned, not just the head, so "x.song,ok" yields
            // "x.song,ok".
            if (ValueTokens.Contains(token) || SearchValueTokens.Contains(token))
                return Clip(word);
        }
        return null;
    }

    /// <summary>Metinde bir şarkı bağlaması var mı.</summary>
    public static bool Any(string? text) => Find(text) is not null;

    /// <summary>
    /// Ön ek bir sözcüğün başında durmalı ve hemen ardından boşluk olmayan bir karakter gelmeli.
    /// </summary>
    private static bool HasValueMarkerBoundary(string text, int start, int prefixLength)
    {
        // A letter or digit before the match means the prefix sits inside another word.
        if (start > 0 && char.IsLetterOrDigit(text[start - 1]))
            return false;

        var pos = start + prefixLength;
        // A prefix at the very end of the text, or one followed by whitespace, carries no value
        // and does not count.
        return pos < text.Length && !char.IsWhiteSpace(text[pos]);
    }

    /// <summary>Verilen konumu içeren boşluksuz parçayı alır.</summary>
    private static string TakeFragment(string text, int index)
    {
        var start = index;
        var end = index;

        while (start > 0 && !char.IsWhiteSpace(text[start - 1]))
            start--;

        while (end < text.Length && !char.IsWhiteSpace(text[end]))
            end++;

        return Clip(text.Substring(start, end - start));
    }

    private static string Clip(string fragment)
    {
        if (fragment.Length > MaxFragmentLength)
            return fragment.Substring(0, MaxFragmentLength);

        return fragment;
    }
}
