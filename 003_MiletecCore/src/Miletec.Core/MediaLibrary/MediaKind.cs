namespace Miletec.Core.MediaLibrary;

/// <summary>What a library file holds. Stored by name.</summary>
public enum MediaKind
{
    Image,
    Video,
    Audio,
}
