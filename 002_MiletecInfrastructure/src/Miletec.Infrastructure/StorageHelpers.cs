/*
 * Provides the file helpers behind media imports. A copy writes to a name ending in the partial
 * suffix and renames it to the final name only after the byte count checks out, so leftovers from
 * an interrupted import can be found by that suffix.
 */
namespace Miletec.Infrastructure;

internal static class StorageHelpers
{
    public const string PartialSuffix = ".partial";

    public const int BufferSize = 1024 * 1024;

    /// <summary>
    /// The match ignores case, so a name ending in ".PARTIAL" also counts.
    /// </summary>
    public static bool HasPartialSuffix(string path) =>
        path.EndsWith(PartialSuffix, StringComparison.OrdinalIgnoreCase);

    public static string WithPartialSuffix(string path) => path + PartialSuffix;

    public static async Task<bool> CopyToFileAsync(
        Stream stream, string destination, long expectedBytes, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // Zero is refused up front because the percentage below divides by expectedBytes.
        if (expectedBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(expectedBytes));
        }

        string partial = WithPartialSuffix(destination);
        byte[] buffer = new byte[BufferSize];
        long copied = 0;
        int lastPercent = -1;

        progress?.Report(0);

        // CreateNew throws IOException if a partial file by this name already exists, rather than
        // overwriting it.
        await using (FileStream output = new(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None, BufferSize, useAsync: true))
        {
            while (true)
            {
                int read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (read is 0)
                {
                    break;
                }

                // A stream longer than declared stops the copy with false, and the partial file is
                // left for the caller to delete.
                if (copied + read > expectedBytes)
                {
                    return false;
                }

                await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                copied += read;

                // Progress is reported only when the whole percent changes: with 1,000 expected
                // bytes and 250 copied, percent is 25, and the report is 0.25.
                int percent = (int)(copied * 100 / expectedBytes);
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress?.Report(Math.Min(1, (double)copied / expectedBytes));
                }
            }

            await output.FlushAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        // Both the running count and the on-disk length must equal expectedBytes, so a source that
        // ends early returns false.
        if (copied == expectedBytes && new FileInfo(partial).Length == expectedBytes)
        {
            File.Move(partial, destination);
            return true;
        }

        return false;
    }

    public static IEnumerable<string> EnumeratePartialFiles(string directory)
        => Directory.EnumerateFiles(directory, $"*{PartialSuffix}");

    public static long GetFreeSpace(string path)
    {
        string? root = Path.GetPathRoot(Path.GetFullPath(path));
        // Free space counts as unlimited when no root can be taken from the path.
        return string.IsNullOrEmpty(root) ? long.MaxValue : new DriveInfo(root).AvailableFreeSpace;
    }
}
