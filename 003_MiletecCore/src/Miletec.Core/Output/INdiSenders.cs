namespace Miletec.Core.Output;

/// <summary>The NDI streams the outputs send.</summary>
public interface INdiSenders
{
    /// <summary>Whether NDI is installed.</summary>
    bool IsAvailable { get; }

    long? Open(string name, int width, int height, NdiQuality quality);

    bool Rename(long handle, string name);

    bool SetQuality(long handle, NdiQuality quality);

    bool Show(long handle, OutputScene scene);

    bool Close(long handle);

    void CloseAll();
}
