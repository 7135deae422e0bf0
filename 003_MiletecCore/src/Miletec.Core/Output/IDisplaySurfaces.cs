/*
 * Opens output windows on displays, then moves, fills, checks and closes each one by the long
 * handle that Open returns.
 */
using Miletec.Core.Screens;

namespace Miletec.Core.Output;

/// <summary>The windows the outputs draw in.</summary>
public interface IDisplaySurfaces
{
    long? Open(DisplayDevice display);

    bool Move(long handle, DisplayDevice display);

    bool Show(long handle, OutputScene scene);

    bool Close(long handle);

    DisplayHealth Health(long handle);

    void CloseAll();
}
