namespace Miletec.Core.Backgrounds;

/// <summary>The file names Miletec reads background media by.</summary>
public static class MediaNames
{
    /// <summary>The suffix of the poster Miletec keeps beside each entry in the library.</summary>
    public const string PosterSuffix = ".poster.png";

    public static string PosterFor(string fileName)
    {
        return string.IsNullOrWhiteSpace(fileName) ? string.Empty : fileName + PosterSuffix;
    }
}
