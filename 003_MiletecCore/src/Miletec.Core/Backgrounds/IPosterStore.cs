namespace Miletec.Core.Backgrounds;

/// <summary>Keeps the still pictures shown for videos.</summary>
public interface IPosterStore
{
    /// <summary>The full path of a stored file, or null when it is not one.</summary>
    string? ResolvePath(string? fileName);

    /// <summary>Saves a video's poster; the poster's file name, or null.</summary>
    Task<string?> SavePosterAsync(string fileName, byte[] png, CancellationToken cancellationToken);
}
