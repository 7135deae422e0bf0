using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core;
using Miletec.Core.Abstractions;
using Miletec.Core.Updates;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Account;

/// <summary>Presentation logic of the window that tells an out-of-date client to update.</summary>
public sealed partial class UpdateRequiredViewModel : ObservableObject
{
    private readonly ReleaseInfo _release;
    private readonly ILauncher _launcher;
    private readonly ILogger<UpdateRequiredViewModel> _logger;

    [ObservableProperty] private string? _status;

    public UpdateRequiredViewModel(ReleaseInfo release, ILauncher launcher, ILogger<UpdateRequiredViewModel> logger)
    {
        _release = release ?? throw new ArgumentNullException(nameof(release));
        _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string Message => Text.Format("Update_Message", AppInfo.Version, _release.VersionShown);
    public string Notes => _release.NotesShown;
    public bool HasNotes => Notes.Length > 0;

    [RelayCommand]
    private void Download()
    {
        var address = _release.DownloadAddress;
        if (address is null)
        {
            // Either the service said nothing or it said something unsafe to open.
            Status = Text.Get("Update_UnsafeAddress");
            return;
        }

        if (_launcher.OpenInBrowser(address))
        {
            Status = Text.Get("Update_Opened");
            return;
        }

        // The address is shown rather than copied to a clipboard no one asked for.
        AccountsLog.BrowserRefused(_logger);
        Status = Text.Format("Update_NoBrowser", address);
    }
}
