namespace ka;

/// <summary>
/// Core's string table, each string under the name its callers ask for it by.
/// </summary>
internal static class lg
{
    // HomeMoment: the greetings by part of the day, and the date and time lines.
    internal static string I() => "Welcome";
    internal static string i() => "Good morning";
    internal static string J() => "Good afternoon";
    internal static string j() => "Good evening";
    internal static string K() => "dddd, d MMMM yyyy";
    internal static string k() => "h:mm tt";

    // UpdateNotice: the sentence around the version and the days left.
    internal static string S() => "Miletec ";
    internal static string s() => " is available. Install it within the next ";
    internal static string T() => " days.";
    internal static string t() => " is available. Install it today.";

    // ReleaseInfo: the one host a download comes from, and the end of notes cut short.
    internal static string R() => "github.com";
    internal static string L() => "…";

    // SlideEdits and LyricPaste: line breaks, and the blank line between two slides.
    internal static string w() => "\r\n";
    internal static string X() => "\n";
    internal static string aK() => "\n\n";

    internal static string ak() => "song.slide.empty";
    internal static string aL() => "A slide needs some words. To take it away, delete the slide.";
    internal static string al() => "song.slide.missing";
    internal static string aM() => "That slide is no longer in the song. The song has been read again.";
    internal static string am() => "song.slide.last";
    internal static string aN() => "A song needs at least one slide.";

    // PlaylistValidation.
    internal static string aD() => "playlist.name.required";
    internal static string ad() => "Give the playlist a name.";
    internal static string aE() => "playlist.name.too_long";
    internal static string ae() => "A playlist name is at most ";
    internal static string aF() => " characters.";
    internal static string af() => "playlist.name.taken";
    internal static string aG() => "Another playlist already has that name.";
    internal static string ag() => "playlist.limit_reached";
    internal static string aH() => "There are already ";
    internal static string ah() => " playlists. Delete one that is no longer used to make room.";
    internal static string aI() => "playlist.songs.limit_reached";
    internal static string ai() => "This playlist already holds ";
    internal static string aJ() => " songs. Start another playlist for the rest.";

    // LyricPaste.
    internal static string x() => "song.paste.nothing";
    internal static string Y() => "There is nothing to paste. Copy the words of the song first.";
    internal static string y() => "song.paste.too_long";
    internal static string Z() => "A song is at most ";
    internal static string z() => "N0";
    internal static string aA() => " characters, and the copied text is longer. Copy just the song.";
    internal static string aa() => "song.paste.link";
    internal static string aB() => "What was copied is a link, not the words. Open it and copy the words of the song.";
}
