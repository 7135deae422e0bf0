using Microsoft.Extensions.Logging;

namespace Miletec.Features.Bible;

/// <summary>The Bible feature's structured messages — the sending, the library not opening, a
/// failed read, a word search, and another translation shown, each a source-generated event.
/// What is logged is the outcome and the place, never the text.</summary>
internal static partial class BibleLog
{
    [LoggerMessage(EventId = 2800, Level = LogLevel.Information, Message =
        "Scripture sent live: book {bookNumber}, chapter {chapterNumber}, position {position}.")]
    public static partial void VerseSentLive(ILogger logger, int bookNumber, int chapterNumber, int position);

    [LoggerMessage(EventId = 2801, Level = LogLevel.Warning, Message =
        "The Bible workspace has no books to show; the library refused to open.")]
    public static partial void BooksUnavailable(ILogger logger);

    [LoggerMessage(EventId = 2802, Level = LogLevel.Error, Message =
        "The Bible workspace could not read what was asked of it.")]
    public static partial void BrowseFailed(ILogger logger, Exception exception);

    [LoggerMessage(EventId = 2804, Level = LogLevel.Debug, Message =
        "A word search found {matchCount} matches.")]
    public static partial void WordsSearched(ILogger logger, int matchCount);

    [LoggerMessage(EventId = 2805, Level = LogLevel.Information, Message =
        "The Bible workspace now shows {translation}, at the same place.")]
    public static partial void TranslationShown(ILogger logger, string translation);
}
