using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
/// The church's brand images, stored as files in the brand folder and named in the
/// settings. The current profile is held in memory.
/// </summary>
/// <remarks>
/// An image is checked — its length, its header and the size of its canvas — before
/// it is copied in, and a copy that fails is removed again.
/// </remarks>
public sealed class ChurchProfileStore : IChurchProfileStore
{
    private readonly ISettingsRepository settings;
    private readonly IAppPaths paths;
    private readonly ILogger<ChurchProfileStore> logger;
    private readonly Dictionary<BrandAsset, (int Width, int Height)> sizes = [];

    public ChurchProfileStore(ISettingsRepository settings, IAppPaths paths, ILogger<ChurchProfileStore> logger)
    {
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this.paths = paths ?? throw new ArgumentNullException(nameof(paths));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public event EventHandler? Changed;

    /// <inheritdoc />
    public ChurchProfile Current { get; private set; } = ChurchProfile.Empty;

    /// <inheritdoc />
    public async Task<ChurchProfile> LoadAsync(CancellationToken cancellationToken)
    {
        // Leftovers from earlier work are cleared before the settings are read, so a partial copy
        // never outlives a restart.
        Tidy();

        var values = await settings.ListAsync(cancellationToken).ConfigureAwait(false);
        Current = new ChurchProfile(
            FileValue(values, StringTable.CachedText843()),
            FileValue(values, StringTable.CachedText844()));

        // ReadSizes goes through ResolvePath, which reads Current, so it must run after Current is
        // set.
        ReadSizes();
        Changed?.Invoke(this, EventArgs.Empty);
        return Current;
    }

    /// <inheritdoc />
    public async Task<Result> ImportAsync(BrandAsset asset, string sourcePath, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return Result.Failure(ChurchValidation.ImageUnreadable);
        }

        // Lowercased so an upper-case extension is accepted, and the stored name takes the
        // lower-case form: Logo.PNG is stored as 32 hex digits plus .png.
        var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
        if (!ChurchValidation.IsAcceptedImage(extension))
        {
            return Result.Failure(ChurchValidation.ImageUnsupported);
        }

        if (!MediaPaths.IsRegularFile(sourcePath))
        {
            BrandLogMessages.LogBrandPictureRefused(logger, ChurchValidation.ImagePathRefused.Code);
            return Result.Failure(ChurchValidation.ImagePathRefused);
        }

        var previous = Current.FileFor(asset) ?? string.Empty;

        // The file is written under its own name first and the setting pointed at it
        // afterwards, so the settings never name a file that is not there.
        var file = $"{Guid.NewGuid():N}{extension}";
        var destination = Path.Combine(paths.BrandDirectory, file);

        try
        {
            var imported = await CopyAsync(sourcePath, destination, cancellationToken).ConfigureAwait(false);
            if (imported.IsFailure)
            {
                // Removes both the partial file and the named destination, whichever the failed
                // copy left.
                Tidy(destination);
                return imported;
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled copy still removes what it wrote, then cancels as before.
            Tidy(destination);
            throw;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Tidy(destination);
            BrandLogMessages.LogBrandPictureReadFailed(logger, exception);
            return Result.Failure(ChurchValidation.ImageUnreadable);
        }

        var stored = await settings
            .SetAsync(BrandAssets.Key(asset), file, cancellationToken)
            .ConfigureAwait(false);
        // When the setting cannot be written, the new copy is removed and the previous file and
        // profile stay as they were.
        if (stored.IsFailure)
        {
            Discard(file);
            return stored;
        }

        // The profile changes, and the old file is removed, only once the setting names the new
        // file. If the old file cannot be deleted, it is left behind while the setting already
        // points past it.
        Current = Current.With(asset, file);
        Discard(previous);
        // ReadSizes runs here for the same reason: Current must already name the new file.
        ReadSizes();

        BrandLogMessages.LogAssetStored(logger, asset);
        Changed?.Invoke(this, EventArgs.Empty);
        return Result.Success();
    }

    /// <inheritdoc />
    public async Task<Result> ClearAsync(BrandAsset asset, CancellationToken cancellationToken)
    {
        var previous = Current.FileFor(asset) ?? string.Empty;
        // On a clear, the setting goes first, and the file is removed only once nothing names it;
        // a failed write changes nothing.
        var cleared = await settings.SetAsync(BrandAssets.Key(asset), null, cancellationToken).ConfigureAwait(false);
        if (cleared.IsFailure)
        {
            return cleared;
        }

        Current = Current.With(asset, null);
        Discard(previous);
        // Only this asset's size is dropped; the others stay as read.
        sizes.Remove(asset);

        Changed?.Invoke(this, EventArgs.Empty);
        return Result.Success();
    }

    /// <inheritdoc />
    public string? ResolvePath(BrandAsset asset)
    {
        var file = Current.FileFor(asset);
        if (file is null || file.Length == 0)
        {
            return null;
        }

        // The setting is data, and a relative reach in it — ..\..\secret.png — would
        // address outside the folder. A name that is not a name here is dropped.
        if (!ChurchValidation.IsAcceptedImage(Path.GetExtension(file)))
        {
            return null;
        }

        var resolved = PathGuard.ResolveFileWithin(paths.BrandDirectory, file);
        // A setting that names a missing file resolves to null, as if nothing were set.
        return resolved.IsSuccess && File.Exists(resolved.Value) ? resolved.Value : null;
    }

    /// <inheritdoc />
    public (int Width, int Height)? SizeOf(BrandAsset asset) =>
        sizes.TryGetValue(asset, out var size) ? size : null;

    /// <summary>
    /// Copy the choice in, having checked the file before a byte lands in the brand
    /// folder. An empty or oversized file, a header that does not match the extension,
    /// or a canvas that is too large, each refuse here.
    /// </summary>
    private static async Task<Result> CopyAsync(string source, string destination, CancellationToken cancellationToken)
    {
        await using var input = new FileStream(
            source, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, useAsync: true);

        var length = input.Length;
        if (length == 0)
        {
            return Result.Failure(ChurchValidation.ImageEmpty);
        }

        // Checked before the head buffer is sized, so an oversized file allocates nothing.
        if (length > ChurchValidation.MaxImageBytes)
        {
            return Result.Failure(ChurchValidation.ImageTooLarge);
        }

        // A file shorter than the head gets a buffer of its own size: a 1,000-byte file reads
        // 1,000 bytes, not 65,536.
        var head = new byte[Math.Min(HeadLength, (int)length)];
        // With throwOnEndOfStream off, a file that shrank after its length was taken yields fewer
        // bytes, and only those read are inspected.
        var read = await input.ReadAtLeastAsync(head, head.Length, throwOnEndOfStream: false, cancellationToken)
            .ConfigureAwait(false);
        var inspected = head.AsMemory(0, read);

        var format = ImageHeader.FormatOf(inspected.Span);
        var kind = MediaSignature.Detect(inspected.Span);
        // All three must hold: the content is an image, its format is known, and that format is
        // the one the extension names. A header of one format under another format's extension is
        // refused.
        if (kind != BackgroundKind.Image || format == ImageFormat.Unknown
            || format != ImageHeader.FormatOfExtension(Path.GetExtension(source)))
        {
            return Result.Failure(ChurchValidation.ImageContentMismatch);
        }

        if (!ImageHeaderReader.TryReadImageSize(input, out var width, out var height))
        {
            return Result.Failure(ChurchValidation.ImageContentMismatch);
        }

        if (ImageHeader.IsTooLarge(width, height, ChurchValidation.MaxImageSide, ChurchValidation.MaxImagePixels))
        {
            return Result.Failure(ChurchValidation.ImageTooManyPixels);
        }

        // The header reads above moved the stream forward, so it is rewound here; without this the
        // copy would begin partway into the file and store a truncated image.
        input.Position = 0;
        var wrote = await StorageHelpers.CopyToFileAsync(input, destination, length, null, cancellationToken)
            .ConfigureAwait(false);

        return wrote ? Result.Success() : Result.Failure(ChurchValidation.ImageUnreadable);
    }

    /// <summary>How much of the start of a file is read to recognise its format.</summary>
    private const int HeadLength = 65536;

    /// <summary>
    /// Read the pixel size of each brand image on file.
    /// </summary>
    private void ReadSizes()
    {
        // Cleared first, so an image that is gone or unreadable keeps no stale size.
        sizes.Clear();

        foreach (var asset in BrandAssets.All)
        {
            var path = ResolvePath(asset);
            if (path is null)
            {
                continue;
            }

            try
            {
                using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (ImageHeaderReader.TryReadImageSize(input, out var width, out var height))
                {
                    sizes[asset] = (width, height);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A size only decides how a logo is placed — one file we cannot read is
                // not a reason to forget the others.
                BrandLogMessages.LogOldBrandPictureDeleteFailed(logger, exception);
            }
        }
    }

    /// <summary>
    /// Remove one brand image by its file name; anything but a plain file name is left
    /// alone. Best effort: a file still on disk is harmless, the setting no longer names it.
    /// </summary>
    private void Discard(string? file)
    {
        if (!PathGuard.IsPlainFileName(file))
        {
            return;
        }

        var failure = MediaSafety.TryDelete(paths.BrandDirectory, Path.Combine(paths.BrandDirectory, file!));
        if (failure is not null)
        {
            BrandLogMessages.LogOldBrandPictureDeleteFailed(logger, failure);
        }
    }

    /// <summary>
    /// Remove a copy that did not go through, together with the partial file the copy
    /// writes on its way.
    /// </summary>
    private void Tidy(string? active)
    {
        Discard(Path.GetFileName(StorageHelpers.WithPartialSuffix(active)));
        Discard(Path.GetFileName(active));
    }

    /// <summary>Clear what earlier work left behind in the brand folder.</summary>
    private void Tidy()
    {
        var directory = paths.BrandDirectory;
        if (!Directory.Exists(directory))
        {
            return;
        }

        var files = MediaSafety.TryDelete(directory);
        // Logged only when the sweep deleted or kept at least one file.
        if (files.Deleted + files.Kept > 0)
        {
            BackgroundLogMessages.LogPendingDeletesKept(logger, files.Deleted, files.Kept);
        }

        try
        {
            // Enumerating the folder can itself throw, so it sits inside the try.
            foreach (var partial in StorageHelpers.EnumeratePartialFiles(directory))
            {
                Discard(Path.GetFileName(partial));
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            BrandLogMessages.LogOldBrandPictureDeleteFailed(logger, exception);
        }
    }

    /// <summary>
    /// The file name stored under a key, or null where the setting is missing or names
    /// anything but a plain image file.
    /// </summary>
    private static string? FileValue(IReadOnlyDictionary<string, string> values, string key)
    {
        // A missing setting, or one naming anything but a plain image file name, loads as null, so
        // Current never holds such a name.
        if (!values.TryGetValue(key, out var file) || !PathGuard.IsPlainFileName(file)
            || !ChurchValidation.IsAcceptedImage(Path.GetExtension(file)))
        {
            return null;
        }

        return file;
    }
}
