namespace Miletec.Core.Output;

/// <summary>The sound levels of the outputs.</summary>
public interface IAudioMeters
{
    AudioLevel? Read(string key);
}
