using Microsoft.Data.Sqlite;

namespace Miletec.Infrastructure;

internal static class SqliteReaderExtensions
{
    /// <summary>
    /// Reads a stored integer as an <see cref="int"/>, held between zero and <see cref="int.MaxValue"/>.
    /// </summary>
    public static int GetClampedInt32(this SqliteDataReader reader, int ordinal)
    {
        return (int)Math.Clamp(reader.GetInt64(ordinal), 0L, int.MaxValue);
    }
}
