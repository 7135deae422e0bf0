namespace Miletec.Core.Remote;

/// <summary>An encoded QR symbol: its version, its width in modules, and which modules are dark.</summary>
public sealed class QrSymbol
{
    private readonly bool[,] modules;

    internal QrSymbol(int version, int size, bool[,] modules)
    {
        Version = version;
        Size = size;
        this.modules = modules;
    }

    public int Version { get; }

    public int Size { get; }

    public bool IsDark(int row, int column)
    {
        return modules[row, column];
    }
}
