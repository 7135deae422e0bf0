namespace Miletec.Core.Settings;

/// <summary>The keys of the settings more than one part of Miletec reads.</summary>
public static class SettingsKeys
{
    /// <summary>The code of the Bible translation last chosen.</summary>
    public const string BibleTranslation = "bible.translation";
}
