namespace Miletec.Core.Settings;

/// <summary>The church's brand pictures as stored: the file name of each in the brand folder, or none.</summary>
public sealed record ChurchProfile(string? LogoFile, string? ThumbnailFile)
{
    /// <summary>No picture chosen.</summary>
    public static ChurchProfile Empty { get; } = new(null, null);

    /// <summary>The file of one picture, or none.</summary>
    public string? FileFor(BrandAsset asset) => asset == BrandAsset.Logo ? LogoFile : ThumbnailFile;

    /// <summary>The profile with one picture's file replaced, or cleared with <c>null</c>.</summary>
    public ChurchProfile With(BrandAsset asset, string? file)
        => asset == BrandAsset.Logo ? this with { LogoFile = file } : this with { ThumbnailFile = file };
}
