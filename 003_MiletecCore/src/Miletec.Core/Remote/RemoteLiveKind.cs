namespace Miletec.Core.Remote;

/// <summary>What is on screen, as the phone sees it.</summary>
public enum RemoteLiveKind
{
    Nothing,
    Song,
    Scripture,
}
