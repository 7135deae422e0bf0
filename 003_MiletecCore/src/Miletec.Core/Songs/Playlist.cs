using Miletec.Core.Primitives;

namespace Miletec.Core.Songs;

/// <summary>A named run of songs someone put together in the order they sing them. Honestly a value - see <c>SongPlay</c>'s note on why that is written by hand.</summary>
public sealed record Playlist(long Id, string Name, int SongCount)
{
    /// <summary>
    /// A playlist printed or bound to a list shows only its name, not the generated record text
    /// with the Id and SongCount.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>The rules behind a playlist's own name - pure, so it is checked the same way it is saved.</summary>
public static class PlaylistValidation
{
    /// <summary>The longest a playlist's name is kept - a list to tell one thing apart from another, not a sentence.</summary>
    public const int MaxNameLength = 120;

    /// <summary>There is nothing to call it.</summary>
    public static readonly Error NameRequired = new(
        ka.lg.aD(),
        ka.lg.ad());

    /// <summary>Too long to read as a name to scroll past - said where it happens, not quietly cut down.</summary>
    public static readonly Error NameTooLong = new(
        ka.lg.aE(),
        ka.lg.ae() + MaxNameLength + ka.lg.aF());

    /// <summary>There is already one by that name - two that read the same are for one telling apart.</summary>
    public static readonly Error NameTaken = new(
        ka.lg.af(),
        ka.lg.aG());

    /// <summary>
    /// One more than the most a church keeps. A playlist that grows without end is a cupboard no one sorts and
    /// no one finds a thing in, so hitting the ceiling is told everyone, and it names what to do rather than
    /// only that it can't be done.
    /// </summary>
    public static readonly Error PlaylistLimitReached = new(
        ka.lg.ag(),
        ka.lg.aH() + 500 + ka.lg.ah());

    /// <summary>One more than the most songs a playlist carries - and what to do instead of adding another.</summary>
    public static readonly Error SongLimitReached = new(
        ka.lg.aI(),
        ka.lg.ai() + 500 + ka.lg.aJ());

    /// <summary>The name as it is kept, or the rule it broke - never a guess at what was meant.</summary>
    public static Result<string> CleanName(string? name)
    {
        // Null, empty and whitespace-only names stop here, so VisibleText.Line is never handed
        // null.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<string>.Failure(NameRequired);
        }

        // A name is one line, and a name is not a sentence someone would have made several lines -
        // a caller that hands one over anyway has it read as one line.
        var line = VisibleText.Line(name);

        // Checked again after Line. A non-blank input whose cleaned line comes back empty is still
        // no name, never a valid empty one.
        if (line.Length == 0)
        {
            return Result<string>.Failure(NameRequired);
        }

        // The limit applies to the cleaned line, not the raw input. 120 characters pass and 121
        // fail, counted as .NET string length (UTF-16 units).
        return line.Length <= MaxNameLength
            ? Result<string>.Success(line)
            : Result<string>.Failure(NameTooLong);
    }
}
