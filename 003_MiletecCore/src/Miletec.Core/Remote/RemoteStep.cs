namespace Miletec.Core.Remote;

/// <summary>Which way the phone steps the slides.</summary>
public enum RemoteStep
{
    Next,
    Previous,
}
