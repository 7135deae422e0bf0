using Miletec.Core.Remote;

namespace Miletec.Infrastructure;

/// <summary>What a paired phone asks for; <see cref="Type"/> names the ask and says which fields it carries.</summary>
/// <param name="Type">The ask: state, search, playlists, playlist, present, step, slide, books, find, verses, chapter or verse.</param>
/// <param name="Id">A song (present) or playlist (playlist).</param>
/// <param name="Number">The slide to show.</param>
/// <param name="Book">The Bible book's number.</param>
/// <param name="Chapter">The chapter's number.</param>
/// <param name="Verse">The verse's number.</param>
/// <param name="Query">What was typed.</param>
/// <param name="Do">The direction of a step: next or previous.</param>
internal sealed record RemoteRequest(
    string Type,
    long? Id = null,
    int? Number = null,
    int? Book = null,
    int? Chapter = null,
    int? Verse = null,
    string? Query = null,
    string? Do = null);

/// <summary>What is live, sent as the answer to every change and pushed on each of the operator's.</summary>
internal sealed record StateMessage(
    string Type,
    bool Live,
    string Kind,
    string Title,
    int Number,
    int Count,
    string Text,
    IReadOnlyList<RemoteSlide> Slides);

/// <summary>The songs a search found.</summary>
internal sealed record SongsMessage(string Type, string Query, IReadOnlyList<RemoteSong> Songs);

/// <summary>Every playlist.</summary>
internal sealed record PlaylistsMessage(string Type, IReadOnlyList<RemotePlaylist> Playlists);

/// <summary>The songs of one playlist.</summary>
internal sealed record PlaylistMessage(string Type, long Id, IReadOnlyList<RemoteSong> Songs);

/// <summary>The books of the current Bible.</summary>
internal sealed record BooksMessage(string Type, IReadOnlyList<RemoteBook> Books);

/// <summary>One chapter's verses.</summary>
internal sealed record ChapterMessage(string Type, int Book, string BookName, int Number, IReadOnlyList<RemoteSlide> Verses);

/// <summary>The answer to finding a reference.</summary>
/// <param name="Go">Whether the reference names one verse, which the phone may show straight away.</param>
/// <param name="Ok">Whether it was a reference at all; <paramref name="Hint"/> says why not.</param>
internal sealed record VerseQuery(
    string Type,
    string Query,
    bool Go,
    bool Ok,
    string Hint,
    int Book,
    int Chapter,
    int Verse);

/// <summary>The verses a word search found, and how many there were in all.</summary>
internal sealed record VersesMessage(string Type, string Query, int Total, IReadOnlyList<RemoteVerse> Verses);

/// <summary>A refusal or a problem, named by the phone string it shows.</summary>
internal sealed record Notice(string Type, string Message);

/// <summary>The key typed on the phone.</summary>
internal sealed record PairRequest(string Key);

/// <summary>Whether the key paired the phone; <see cref="Hint"/> names the phone string for a refusal.</summary>
/// <remarks>The token the pairing buys travels as a cookie, never in the body.</remarks>
internal sealed record PairResponse(string Type, bool Ok, string Hint);
