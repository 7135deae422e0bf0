using System.Buffers;
using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>Şarkı sözlerini sunu slaytlarına böler. Boş satır yeni slayt açar.</summary>
public static class SlideSplitter
{
    public static IReadOnlyList<SongSlide> Split(string lyrics)
    {
        if (string.IsNullOrWhiteSpace(lyrics))
            return [];

        var slides = new List<SongSlide>();
        var current = new List<string>();

        foreach (var lineSpan in lyrics.AsSpan().EnumerateLines())
        {
            var line = lineSpan.TrimEnd();
            if (line.IsWhiteSpace())
            {
                Flush(slides, current);
                continue;
            }

            current.Add(line.ToString());
        }

        Flush(slides, current);
        return slides;
    }

    /// <summary>
    /// Gösterim için slaytları verir: sınırlar aşılıyorsa en çok 300 slayt alınır ve her slaytın
    /// metni 1000 karakterde kesilir.
    /// </summary>
    public static IReadOnlyList<SongSlide> ForShowing(string lyrics)
    {
        var parts = Split(lyrics);
        if (IsWithinLimits(parts))
            return parts;

        return [.. parts.Take(300)
                    .Select(part => part with { Text = TextBounds.Cut(part.Text, 1000) })];
    }

    /// <summary>
    /// Slaytlar gösterim sınırları içinde mi: en çok 300 slayt, her slaytın metni en çok 1000 karakter.
    /// </summary>
    public static bool IsWithinLimits(IReadOnlyList<SongSlide> slides)
    {
        ArgumentNullException.ThrowIfNull(slides);

        return slides.Count <= 300
            && slides.All(slide => slide.Text.Length <= 1000);
    }

    private static void Flush(List<SongSlide> slides, List<string> current)
    {
        if (current.Count == 0)
            return;

        slides.Add(new SongSlide(slides.Count + 1, string.Join('\n', current)));
        current.Clear();
    }
}
