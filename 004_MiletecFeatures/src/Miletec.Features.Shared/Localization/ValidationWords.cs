namespace Miletec.Features.Shared.Localization;

/// <summary>
/// The shared field messages behind <c>SongValidation</c>, which owns the
/// limits and the codes but produces no words of its own. This is where
/// its words live, so they only have to be worded once.
/// </summary>
internal static class ValidationWords
{
    public static string Common_Required => Text.Get("Common_Required");

    public static string SongEdit_TitleRequired => Text.Get("SongEdit_TitleRequired");

    public static string SongEdit_TitleTooLong => Text.Get("SongEdit_TitleTooLong");

    public static string SongEdit_LyricsRequired => Text.Get("SongEdit_LyricsRequired");

    public static string SongEdit_LyricsTooLong => Text.Get("SongEdit_LyricsTooLong");

    public static string SongEdit_AuthorTooLong => Text.Get("SongEdit_AuthorTooLong");

    public static string SongEdit_ChordTooLong => Text.Get("SongEdit_ChordTooLong");

    public static string SongEdit_NotesTooLong => Text.Get("SongEdit_NotesTooLong");
}
