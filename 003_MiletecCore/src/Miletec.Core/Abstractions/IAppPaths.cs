namespace Miletec.Core.Abstractions;

/// <summary>Where the program keeps its data on this machine.</summary>
public interface IAppPaths
{
    /// <summary>The folder of the church's logo and thumbnail.</summary>
    string BrandDirectory { get; }

    /// <summary>The library database.</summary>
    string DatabaseFile { get; }

    /// <summary>The folder of the diagnostic log files.</summary>
    string LogsDirectory { get; }

    /// <summary>The folder of imported backgrounds.</summary>
    string MediaDirectory { get; }

    /// <summary>The folder of the media library's files.</summary>
    string MediaLibraryDirectory { get; }

    /// <summary>The folder of the saved sign-in and the device identity.</summary>
    string SessionDirectory { get; }
}
