using System.IO;
using System.Windows.Media.Imaging;

namespace Miletec.Features.Shared.Media;

/// <summary>
/// Keeps the most recently asked-for decoded pictures, up to a fixed count.
/// The least recently used one is dropped first; a picture asked for again
/// after that is decoded again.
/// </summary>
internal sealed class PictureCache(Func<string, BitmapSource?> decode, int capacity)
{
    private readonly Func<string, BitmapSource?> _decode = decode
        ?? throw new ArgumentNullException(nameof(decode));

    private readonly int _capacity = capacity
        is var value && value >= 1 ? value
        : throw new ArgumentOutOfRangeException(nameof(capacity));

    private readonly System.Threading.Lock _gate = new();

    private readonly Dictionary<Stamp, LinkedListNode<(Stamp Stamp, Task<BitmapSource?> Decoded)>>
        _entries = [];

    private readonly LinkedList<(Stamp Stamp, Task<BitmapSource?> Decoded)> _recent = [];

    /// <summary>A file's state — a picture replaced in place gets a new one.</summary>
    private readonly record struct Stamp(string Path, DateTime Written, long Length)
    {
        public bool Equals(Stamp other)
            => string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase)
               && Written == other.Written && Length == other.Length;

        public override int GetHashCode()
            => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(Path), Written, Length);
    }

    public int Capacity => _capacity;

    /// <summary>How many decodes were started.</summary>
    internal int Decodes { get; private set; }

    /// <summary>
    /// The decode runs on a worker. A missing or refused file comes back null.
    /// </summary>
    public Task<BitmapSource?> Get(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !LocalFile.IsAllowed(path)
            || StampOf(path) is not { } stamp)
        {
            return Task.FromResult<BitmapSource?>(null);
        }

        using var claim = _gate.EnterScope();
        if (_entries.TryGetValue(stamp, out var existing))
        {
            _recent.Remove(existing);
            _recent.AddFirst(existing);
            return existing.Value.Decoded;
        }

        Decodes++;
        var decoded = Task.Run(() => Decode(path));
        _entries[stamp] = _recent.AddFirst((stamp, decoded));

        while (_recent.Count > _capacity && _recent.Last is { } oldest)
        {
            _recent.RemoveLast();
            _entries.Remove(oldest.Value.Stamp);
        }

        return decoded;
    }

    private BitmapSource? Decode(string path)
    {
        try { return _decode(path); }
        catch (Exception) { return null; }
    }

    private static Stamp? StampOf(string path)
    {
        try
        {
            var info = new FileInfo(path);
            return info.Exists ? new Stamp(info.FullName, info.LastWriteTimeUtc, info.Length) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
