using System.Security;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.MediaLibrary;
using Miletec.Core.Platform;
using Miletec.Core.Primitives;
using Miletec.Core.Security;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure.Storage.Media;

/// <summary>
/// The media library's files on disk, in <see cref="IAppPaths.MediaLibraryDirectory"/>; the rows naming them
/// are <see cref="Sqlite.SqliteMediaLibrary"/>'s.
/// </summary>
/// <remarks>
/// An import is checked in order — source, extension, size against the quota, the file's own header, the
/// declared pixels, then free space — and copied through a partial file that only a finished copy renames.
/// Every stored name is a fresh GUID, resolved with <see cref="PathGuard.ResolveFileWithin" />.
/// </remarks>
public sealed class MediaLibraryFiles : IMediaLibraryFiles, IPosterStore
{
    private readonly IAppPaths _paths;
    private readonly ILogger<MediaLibraryFiles> _logger;
    private readonly MediaQuota _quota;
    private readonly Func<string, long> _freeBytes;

    public MediaLibraryFiles(IAppPaths paths, ILogger<MediaLibraryFiles> logger)
        : this(paths, logger, MediaQuota.Shipped, StorageHelpers.GetFreeSpace)
    {
    }

    /// <param name="quota">What each medium may take.</param>
    /// <param name="freeBytes">Free space where the library lives; the default asks the OS.</param>
    internal MediaLibraryFiles(IAppPaths paths, ILogger<MediaLibraryFiles> logger, MediaQuota quota, Func<string, long> freeBytes)
    {
        _paths = paths ?? throw new ArgumentNullException(nameof(paths));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _quota = quota ?? throw new ArgumentNullException(nameof(quota));
        _freeBytes = freeBytes ?? throw new ArgumentNullException(nameof(freeBytes));
        Directory.CreateDirectory(_paths.MediaLibraryDirectory);
        SweepPartial();
    }

    public async Task<Result<StoredLibraryFile>> ImportAsync(
        string path, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        if (!MediaPaths.IsRegularFile(path))
        {
            return Refuse(MediaLibraryRules.PathRefused);
        }

        string extension = Path.GetExtension(path).ToLowerInvariant();
        if (MediaLibraryRules.KindForExtension(extension) is not { } kind)
        {
            return Refuse(MediaLibraryRules.UnsupportedFormat);
        }

        string destination = Path.Combine(_paths.MediaLibraryDirectory, $"{Guid.NewGuid():N}{extension}");
        string partial = StorageHelpers.WithPartialSuffix(destination);
        try
        {
            await using FileStream source = new(path, FileMode.Open, FileAccess.Read, FileShare.Read, StorageHelpers.BufferSize, useAsync: true);
            long size = source.Length;
            if (size == 0)
            {
                return Refuse(MediaLibraryRules.FileEmpty);
            }

            if (size > _quota.LimitFor(kind))
            {
                return Refuse(MediaLibraryRules.TooLargeFor(kind));
            }

            // The medium is decided by the bytes; the extension only says what they must be.
            byte[] header = new byte[MediaLibrarySignature.HeaderBytes];
            int read = await source.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancellationToken)
                .ConfigureAwait(false);
            if (!MediaLibrarySignature.Matches(header.AsSpan(0, read), kind))
            {
                return Refuse(MediaLibraryRules.ContentMismatch);
            }

            if (kind is MediaKind.Image)
            {
                if (!ImageHeaderReader.TryReadImageSize(source, out int width, out int height))
                {
                    return Refuse(MediaLibraryRules.ContentMismatch);
                }

                if (ImageHeader.IsTooLarge(width, height, MediaLibraryRules.MaxImageSide, MediaLibraryRules.MaxImagePixels))
                {
                    return Refuse(MediaLibraryRules.ImageTooManyPixels);
                }
            }

            if (!ImportSource.LeavesHeadroom(_freeBytes(_paths.MediaLibraryDirectory), size))
            {
                return Refuse(MediaLibraryRules.DiskFull);
            }

            source.Position = 0;
            if (!await StorageHelpers.CopyToFileAsync(source, destination, size, progress, cancellationToken).ConfigureAwait(false))
            {
                DeleteFile(partial);
                return Refuse(MediaLibraryRules.ImportFailed);
            }

            var stored = new StoredLibraryFile(Path.GetFileName(destination), kind, size, MediaLibraryRules.CleanFileLabel(path));
            MediaLibraryLog.LogFileAdded(_logger, kind, size);
            return Result<StoredLibraryFile>.Success(stored);
        }
        catch (OperationCanceledException)
        {
            DeleteFile(partial);
            DeleteFile(destination);
            throw;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or NotSupportedException or ArgumentException or SecurityException)
        {
            DeleteFile(partial);
            DeleteFile(destination);
            MediaLibraryLog.LogCopyFailed(_logger, ex);
            return Result<StoredLibraryFile>.Failure(MediaLibraryRules.ImportFailed);
        }
    }

    public string? ResolvePath(string? fileName)
    {
        if (fileName is null || StorageHelpers.HasPartialSuffix(fileName))
        {
            return null;
        }
        Result<string> resolved = PathGuard.ResolveFileWithin(_paths.MediaLibraryDirectory, fileName);
        return resolved.IsSuccess && File.Exists(resolved.Value) ? resolved.Value : null;
    }

    /// <summary>Deletes a file and the poster beside it; one that cannot go now goes on a later start.</summary>
    public Task DeleteAsync(string? fileName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return Task.CompletedTask;
        }

        string? path = ResolvePath(fileName);
        if (path is not null)
        {
            DeleteFile(path);
        }

        // A video's poster follows it out, so an orphan never accumulates.
        string? poster = ResolvePath(MediaNames.PosterFor(fileName));
        if (poster is not null)
        {
            DeleteFile(poster);
        }
        return Task.CompletedTask;
    }

    /// <summary>Keeps a video's still picture beside it, under <see cref="MediaNames.PosterFor"/>.</summary>
    public async Task<string?> SavePosterAsync(string fileName, byte[] png, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(png);
        string derivedName = MediaNames.PosterFor(fileName);
        if (png.Length == 0 || StorageHelpers.HasPartialSuffix(derivedName))
        {
            return null;
        }
        Result<string> resolved = PathGuard.ResolveFileWithin(_paths.MediaLibraryDirectory, derivedName);
        if (!resolved.IsSuccess)
        {
            return null;
        }
        try
        {
            await File.WriteAllBytesAsync(resolved.Value, png, cancellationToken).ConfigureAwait(false);
            return resolved.Value;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // A poster that could not be written is drawn again next time.
            MediaLibraryLog.LogStillPictureNotKept(_logger, ex);
            return null;
        }
    }

    private Result<StoredLibraryFile> Refuse(Error error)
    {
        MediaLibraryLog.LogFileRefused(_logger, error.Code);
        return Result<StoredLibraryFile>.Failure(error);
    }

    /// <summary>Clears what an interrupted import or a deferred delete left behind. Called from the constructor.</summary>
    private void SweepPartial()
    {
        (int Deleted, int Kept) count = MediaSafety.TryDelete(_paths.MediaLibraryDirectory);
        if (count.Deleted + count.Kept > 0)
        {
            BackgroundLogMessages.LogPendingDeletesKept(_logger, count.Deleted, count.Kept);
        }

        try
        {
            foreach (string orphan in StorageHelpers.EnumeratePartialFiles(_paths.MediaLibraryDirectory))
            {
                DeleteFile(orphan);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            MediaLibraryLog.LogDeleteDeferred(_logger, ex);
        }
    }

    private void DeleteFile(string path)
    {
        Exception? failure = MediaSafety.TryDelete(_paths.MediaLibraryDirectory, path);
        if (failure is not null)
        {
            MediaLibraryLog.LogDeleteDeferred(_logger, failure);
        }
    }
}
