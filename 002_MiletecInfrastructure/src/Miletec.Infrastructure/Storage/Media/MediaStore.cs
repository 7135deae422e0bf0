using System.Buffers;
using System.Security;
using Localization;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Backgrounds;
using Miletec.Core.Platform;
using Miletec.Core.Primitives;
using Miletec.Core.Security;
using Miletec.Core.Settings;

namespace Miletec.Infrastructure.Storage.Media;

/// <summary>
/// The one custodian of the durable folder: files on disk, never the database.
/// It validates an import in order — source, format, size, the file's own header, then free space — so
/// nothing unchecked is ever written to the folder. Every name it produces is a fresh GUID, and is
/// resolved with <see cref="PathGuard.ResolveFileWithin" />.
/// </summary>
public sealed class MediaStore : IMediaStore, IPosterStore
{
    private const long MaximumImportBytes = 1024L * 1024 * 1024;
    private const int HeaderBytes = 16;
    private const int MaximumImageSide = 16384;
    private const long MaximumImagePixels = 64_000_000L;

    private readonly IAppPaths _paths;
    private readonly ILogger<MediaStore> _logger;

    private readonly Func<string, long> _freeBytes;

    public MediaStore(IAppPaths paths, ILogger<MediaStore> logger)
        : this(paths, logger, StorageHelpers.GetFreeSpace)
    {
    }

    /// <param name="freeBytes">
    /// Free space available where the durable folder lives — injected so the headroom refusal can be
    /// rehearsed against a full disk without one; the default asks the OS.
    /// </param>
    internal MediaStore(IAppPaths paths, ILogger<MediaStore> logger, Func<string, long> freeBytes)
    {
        _paths = paths ?? throw new ArgumentNullException(nameof(paths));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _freeBytes = freeBytes ?? throw new ArgumentNullException(nameof(freeBytes));
        Directory.CreateDirectory(_paths.MediaDirectory);
        SweepPartial();
    }

    public async Task<Result<StoredMedia>> ImportAsync(
        string sourcePath, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        // The source must pass the media-source filter before anything is read from it.
        if (!MediaPaths.IsRegularFile(sourcePath))
        {
            return RefuseImport(BackgroundValidation.PathRefused);
        }

        string extension = Path.GetExtension(sourcePath).ToLowerInvariant();
        BackgroundKind? kind = BackgroundValidation.KindForExtension(extension);
        if (kind is not { } knownKind)
        {
            return RefuseImport(BackgroundValidation.UnsupportedFormat);
        }

        string destination = Path.Combine(_paths.MediaDirectory, $"{Guid.NewGuid().ToString(StringTable.GetString566())}{extension}");
        string partial = StorageHelpers.WithPartialSuffix(destination);
        try
        {
            await using FileStream source = new(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, StorageHelpers.BufferSize, useAsync: true);
            long size = source.Length;
            if (size == 0)
            {
                return RefuseImport(BackgroundValidation.FileEmpty);
            }

            if (size > MaximumImportBytes)
            {
                return RefuseImport(BackgroundValidation.FileTooLarge);
            }

            // Type is decided by content, not by what the name or extension claims.
            byte[] header = new byte[HeaderBytes];
            int read = await source.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancellationToken)
                .ConfigureAwait(false);
            if (!MediaSignature.Matches(header.AsSpan(0, read), knownKind))
            {
                BackgroundLogMessages.LogRefusedBackgroundFile(_logger, knownKind);
                return Result<StoredMedia>.Failure(BackgroundValidation.ContentMismatch);
            }

            // Images only: a picture with an enormous declared canvas is a pixel bomb — it decodes into a
            // bitmap many times the file size, so the pixel count is weighed separately from the size cap.
            if (knownKind is BackgroundKind.Image)
            {
                if (!ImageHeaderReader.TryReadImageSize(source, out int width, out int height))
                {
                    BackgroundLogMessages.LogRefusedBackgroundFile(_logger, knownKind);
                    return Result<StoredMedia>.Failure(BackgroundValidation.ContentMismatch);
                }

                if (ImageHeader.IsTooLarge(width, height, MaximumImageSide, MaximumImagePixels))
                {
                    BackgroundLogMessages.LogRefusedBackgroundFile(_logger, knownKind);
                    return Result<StoredMedia>.Failure(BackgroundValidation.ImageTooManyPixels);
                }
            }

            if (!ImportSource.LeavesHeadroom(_freeBytes(_paths.MediaDirectory), size))
            {
                return RefuseImport(BackgroundValidation.DiskFull);
            }

            source.Position = 0;
            if (!await StorageHelpers.CopyToFileAsync(source, destination, size, progress, cancellationToken).ConfigureAwait(false))
            {
                DeleteFile(partial);
                return RefuseImport(BackgroundValidation.ImportFailed);
            }

            var stored = new StoredMedia(
                Path.GetFileName(destination),
                knownKind,
                size,
                BackgroundValidation.CleanFileLabel(Path.GetFileNameWithoutExtension(sourcePath)));
            BackgroundLogMessages.LogImportedBackground(_logger, stored.Kind, size);
            return Result<StoredMedia>.Success(stored);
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
            // Filesystem faults only — never a program defect.
            DeleteFile(partial);
            DeleteFile(destination);
            BackgroundLogMessages.LogImportFailed(_logger, ex);
            return Result<StoredMedia>.Failure(BackgroundValidation.ImportFailed);
        }
    }

    public string? ResolvePath(string? fileName)
    {
        if (fileName is null || StorageHelpers.HasPartialSuffix(fileName))
        {
            return null;
        }
        Result<string> resolved = PathGuard.ResolveFileWithin(_paths.MediaDirectory, fileName);
        if (!resolved.IsSuccess)
        {
            return null;
        }
        return File.Exists(resolved.Value) ? resolved.Value : null;
    }

    public Task DeleteAsync(string? fileName, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string? path = ResolvePath(fileName);
        if (path is not null)
        {
            DeleteFile(path);
        }
        if (!string.IsNullOrWhiteSpace(fileName))
        {
            // A video's poster file follows it out, so an orphan never accumulates.
            string? poster = ResolvePath(MediaNames.PosterFor(fileName));
            if (poster is not null)
            {
                DeleteFile(poster);
            }
        }
        return Task.CompletedTask;
    }

    public async Task<string?> SavePosterAsync(
        string fileName, byte[] png, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(png);
        string derivedName = MediaNames.PosterFor(fileName);
        if (png.Length == 0 || StorageHelpers.HasPartialSuffix(derivedName))
        {
            return null;
        }
        Result<string> resolved = PathGuard.ResolveFileWithin(_paths.MediaDirectory, derivedName);
        if (!resolved.IsSuccess)
        {
            return null;
        }
        try
        {
            Directory.CreateDirectory(_paths.MediaDirectory);
            string path = resolved.Value;
            await File.WriteAllBytesAsync(path, png, cancellationToken).ConfigureAwait(false);
            return path;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // A poster that could not be written is no loss.
            LogMessages.LogStillPictureNotKept(_logger, ex);
            return null;
        }
    }

    private Result<StoredMedia> RefuseImport(Error error)
    {
        BackgroundLogMessages.LogBackgroundNotTaken(_logger, error.Code);
        return Result<StoredMedia>.Failure(error);
    }

    /// <summary>
    /// Removes partial files left by an interrupted import. Called from the constructor.
    /// </summary>
    private void SweepPartial()
    {
        (int Deleted, int Kept) count = MediaSafety.TryDelete(_paths.MediaDirectory);
        if (count.Deleted + count.Kept > 0)
        {
            BackgroundLogMessages.LogPendingDeletesKept(_logger, count.Deleted, count.Kept);
        }

        try
        {
            foreach (string orphan in StorageHelpers.EnumeratePartialFiles(_paths.MediaDirectory))
            {
                DeleteFile(orphan);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            BackgroundLogMessages.LogStoredFileDeleteFailed(_logger, ex);
        }
    }

    private void DeleteFile(string path)
    {
        Exception? failure = MediaSafety.TryDelete(_paths.MediaDirectory, path);
        if (failure is not null)
        {
            BackgroundLogMessages.LogStoredFileDeleteFailed(_logger, failure);
        }
    }
}
