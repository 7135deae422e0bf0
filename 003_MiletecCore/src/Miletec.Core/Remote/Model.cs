using System;
using System.Collections.Generic;

namespace Miletec.Core.Remote;

/// <summary>
/// The Core-owned DTOs the thin remote exchanges with the operator's own machine — the reading
/// contract, nothing of the engine. They deliberately shadow the <see cref="Content"/> models but are
/// NOT those models: the gRPC surface owns what leaves this machine, and a change to an engine record
/// can never become a wire break. Immutable records, because these are the data that cross the network.
/// </summary>
public sealed record RemotePlaylist(long Id, string Name, int SongCount);

/// <summary>
/// Book numbers, names and chapter counts are wire values of their own, so no engine type leaves
/// the machine with them.
/// </summary>
public sealed record RemoteBook(int Number, string Name, int ChapterCount);

/// <summary>
/// Verses uses RemoteSlide, the same type RemoteView lists, so a client can show a chapter and the
/// live set with one slide reader. BookName travels with the chapter so the client can title it
/// without looking the book up.
/// </summary>
public sealed record RemoteChapter(int Book, string BookName, int Number,
    IReadOnlyList<RemoteSlide> Verses);

/// <summary>
/// The answer to searching for a reference. The remote never coins a boolean once and loses the reason:
/// <see cref="Ok"/> says a chapter came back, and <see cref="Hint"/> carries why it did not (an unparseable
/// reference, or the shipped-scope refusal for a book or chapter the build does not ship). A refusal
/// is a normal reply, so a typo never faults the call or kills the room.
/// </summary>
public sealed record RemoteFind(bool Ok, string Hint, int Book, int Chapter, int Verse)
{
    /// <summary>A refusal with its reason and nothing resolved.</summary>
    public static RemoteFind Refused(string reason) => new(false, reason, 0, 0, 0);
}

/// <summary>
/// What is on air, shown back to the operator. <see cref="Slides"/> is the live set's slide list, so the
/// remote says exactly where a draft is; it is empty only while nothing is on, and then the kind is
/// <see cref="RemoteLiveKind.Nothing"/> too. The kind matters as much as the count: a chapter of one verse
/// is a verse view carrying a count of one, and the remote must not read that as a single
/// verse it should step into again.
/// </summary>
public sealed record RemoteView(RemoteLiveKind Kind, string SourceTitle, int Number, int Count,
    string Text, IReadOnlyList<RemoteSlide> Slides)
{
    /// <summary>The widest slide text sent over the wire, in characters. 400 is what a phone room reads
    /// at distance — a hook's whole paragraph fits, and a verse still fits several to a line.</summary>
    public const int MaxSlideText = 400;

    /// <summary>What is on air, trimmed to the wire. It is heap text, copied on every render,
    /// and the priest's own remote only ever needed to see <em>whether</em> something is on and what it
    /// is — never the whole canon JSON of a 150-verse psalm. Copied, never refetched, so the wire text is
    /// exactly the last answered text minus a tail, and a split pair makes the same cut.</summary>
    public static string Trim(string text) =>
        string.IsNullOrEmpty(text) ? string.Empty : text.Length <= MaxSlideText ? text :
            text[..(char.IsHighSurrogate(text[MaxSlideText - 1]) ? MaxSlideText - 1 : MaxSlideText)];

    /// <summary>Nothing on air — what a room sees before the first step, and a surface shows as the
    /// safe word.</summary>
    public static readonly RemoteView Blank = new(RemoteLiveKind.Nothing, "", 0, 0, "", Array.Empty<RemoteSlide>());

    /// <summary>
    /// Goes by Kind alone, not by Count or Slides, so Blank and any other Nothing view read as off.
    /// A one-verse chapter with a count of one still reads as live.
    /// </summary>
    public bool IsLive => Kind != RemoteLiveKind.Nothing;
}

/// <summary>
/// One Bible verse, numbered exactly for display.
/// </summary>
public sealed record RemoteVerse(int Book, int Chapter, int Number,
    string Reference, string Text);

/// <summary>
/// A verse search's answer: the hits shown (capped, never the whole 35,000-verse set) and how many there
/// were, so the client can say the list is bounded rather than silently presenting a prefix as complete
/// — the full set is reopening with a narrower term, not scrolling a phone.
/// </summary>
public sealed record RemoteVerses(IReadOnlyList<RemoteVerse> Hits, int Total)
{
    /// <summary>The most hits a search replies with. The full match set is the index's <c>Total</c>.</summary>
    public const int MaxHits = 30;

    /// <summary>The shared nothing-found answer.</summary>
    public static readonly RemoteVerses None = new(Array.Empty<RemoteVerse>(), 0);
}
