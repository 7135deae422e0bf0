/*
 * Builds one folder layout under a data root (logs, database file, media, brand, media library)
 * and creates those folders on disk during construction. The public constructor roots it in the
 * per-user local application data folder. Throwaway roots it in a folder accepted by
 * ThrowawayLibrary.Check, and returns null when that check yields null. ResolveDataPath turns
 * stored relative paths into full paths through PathGuard.
 */
using Miletec.Core.Abstractions;
using Miletec.Core.Security;

namespace Miletec.Infrastructure.Storage;

public sealed class AppPaths : IAppPaths
{
    private readonly string dataRoot;
    private readonly string sessionDirectory;
    private readonly string logsDirectory;
    private readonly string databaseFile;
    private readonly string mediaDirectory;
    private readonly string brandDirectory;
    private readonly string mediaLibraryDirectory;

    public AppPaths() : this(DefaultRoot(), sessionDirectory: null) { }

    /// <summary>The same layout under another root, so a test can keep a library in a temp folder.</summary>
    internal AppPaths(string root) : this(root, sessionDirectory: null) { }

    private AppPaths(string defaultRoot, string? sessionDirectory)
    {
        dataRoot = defaultRoot;
        // A null session directory means session data shares the data root.
        this.sessionDirectory = sessionDirectory ?? defaultRoot;
        logsDirectory         = Path.Combine(DataRoot, "logs");
        databaseFile          = Path.Combine(DataRoot, "miletec.db");
        mediaDirectory        = Path.Combine(DataRoot, "media");
        brandDirectory        = Path.Combine(DataRoot, "brand");
        mediaLibraryDirectory = Path.Combine(DataRoot, "media-library");

        // CreateDirectory does nothing for folders that already exist, so building several
        // instances over one root is harmless.
        Directory.CreateDirectory(DataRoot);
        Directory.CreateDirectory(SessionDirectory);
        Directory.CreateDirectory(LogsDirectory);
        Directory.CreateDirectory(MediaDirectory);
        Directory.CreateDirectory(BrandDirectory);
        Directory.CreateDirectory(MediaLibraryDirectory);
    }

    public static AppPaths? Throwaway(string? folder, bool signedOut)
    {
        var defaults = DefaultRoot();
        var root = ThrowawayLibrary.Check(folder, defaults);
        // When signedOut is true, session data lives in the throwaway root too. Otherwise it stays
        // under the default root, so the throwaway library gets only its own data folders.
        return root is null ? null : new AppPaths(root, signedOut ? root : defaults);
    }

    public string DataRoot          => dataRoot;
    public string SessionDirectory  => sessionDirectory;
    public string LogsDirectory => logsDirectory;
    public string DatabaseFile => databaseFile;

    public string MediaDirectory => mediaDirectory;

    public string BrandDirectory => brandDirectory;

    public string MediaLibraryDirectory => mediaLibraryDirectory;

    private static string DefaultRoot()
    {
        // The Create option makes the local application data folder if it is missing.
        var local = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create);
        return Path.Combine(local, "Miletec");
    }

    /// <summary>
    /// Resolves a stored relative path against the data root.
    /// </summary>
    public string ResolveDataPath(string relativePath)
    {
        var resolved = PathGuard.ResolveWithin(DataRoot, relativePath);
        // A path that PathGuard rejects surfaces as an ArgumentException naming relativePath,
        // carrying PathGuard's error message.
        if (!resolved.IsSuccess) throw new ArgumentException(resolved.Error.Message, nameof(relativePath));
        return resolved.Value!;
    }
}
