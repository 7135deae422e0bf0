/*
 * Backs the Account settings page: it shows each brand picture and the licensee name, and lets the
 * user replace or remove a picture. Opened starts one background load. The stored profile fills
 * every picture first, then the name is shown from what is already known and again once the
 * details finish loading. The choose and remove commands go through the dialogs and the profile
 * store, then refresh every picture from the store. Failures become ErrorMessage text and are
 * logged when they are exceptions, and the details' Changed event re-runs the name display until
 * Dispose unsubscribes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Accounts;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings.Account;

/// <summary>
/// The Account page of the settings: who the church is, its pictures, and the
/// licence notice.
///
/// It owns two things: the two pictures being chosen and removed (through
/// <see cref="IChurchProfileStore"/>), and the church's details being read
/// (through <see cref="IChurchDetails"/>). A failure becomes a sentence on the
/// page as well as a log line.
/// </summary>
public sealed partial class AccountSettingsViewModel : ObservableObject, ISettingsGroup, IDisposable
{
    /// <summary>
    /// Shown when the details have no name at all (null), as distinct from NotSet for a blank name.
    /// </summary>
    public const string NotKnown = "—";

    private readonly IChurchProfileStore _church;
    private readonly IChurchDetails _details;
    private readonly ISettingsDialogs _dialogs;
    private readonly ILogger<AccountSettingsViewModel> _logger;

    /// <summary>
    /// Set before the load begins, so a failed load is not retried when the page is opened again.
    /// </summary>
    private bool _loaded;

    public AccountSettingsViewModel(
        IChurchProfileStore church,
        IChurchDetails details,
        ISettingsDialogs dialogs,
        ILogger<AccountSettingsViewModel> logger)
    {
        _church = church ?? throw new ArgumentNullException(nameof(church));
        _details = details ?? throw new ArgumentNullException(nameof(details));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // One entry per asset, in BrandAssets.All order; the collection is built once and never
        // grows or shrinks.
        Pictures = new ObservableCollection<BrandAssetViewModel>(
            BrandAssets.All.Select(static asset => new BrandAssetViewModel(asset)));

        // Changes to the record arrive through the record's own event.
        _details.Changed += OnDetailsChanged;
    }

    public string Title { get; } = Text.Get("Settings_Account");

    public string Purpose { get; } = Text.Get("Account_Purpose");

    public string LicenceLabel { get; } = Text.Get("Account_LicensedUnder");

    public string LicenceNote { get; } = Text.Get("Account_LicenceNote");

    public static string NotSet => Text.Get("Account_NotSet");

    public ObservableCollection<BrandAssetViewModel> Pictures { get; }

    [ObservableProperty] private string _licensedTo = "—";
    [ObservableProperty] private bool _hasLicensee;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _statusMessage;

    /// <summary>
    /// Called by the screen when its page is shown. The church's pictures and
    /// record are not known until it asks; asking once is right.
    /// </summary>
    public void Opened()
    {
        if (_loaded)
        {
            return;
        }

        _loaded = true;
        // Fire-and-forget is acceptable here because LoadAsync catches every exception itself, so
        // the discarded task never ends faulted.
        _ = LoadAsync();
    }

    /// <summary>Stop listening to the record.</summary>
    public void Dispose() => _details.Changed -= OnDetailsChanged;

    [RelayCommand]
    private async Task ChooseAsync(BrandAssetViewModel picture)
    {
        if (picture is null)
        {
            return;
        }

        try
        {
            // A null path means the user cancelled, so nothing is changed and earlier messages
            // stay as they were.
            var source = _dialogs.RequestImage(picture.Asset);
            if (source is null)
            {
                return;
            }

            // Busy is raised only once a file is chosen; the finally block clears it on every exit
            // path.
            picture.IsBusy = true;
            var result = await _church.ImportAsync(picture.Asset, source).ConfigureAwait(true);
            if (result.IsFailure)
            {
                // The status is cleared so that an earlier success message does not sit beside the
                // new error.
                ErrorMessage = ErrorText.For(result.Error!);
                StatusMessage = null;
                return;
            }

            // Refreshes every picture from the store's current state, not only the one just
            // changed.
            await ShowAsync(_church.Current).ConfigureAwait(true);
            ErrorMessage = null;
            StatusMessage = Text.Format("Account_Updated", BrandNames.Name(picture.Asset));
            SettingsLog.BrandPictureChanged(_logger, picture.Asset);
        }
        catch (Exception exception)
        {
            SettingsLog.SettingsFailed(_logger, exception);
            ErrorMessage = Text.Get("Account_SaveFailed");
            StatusMessage = null;
        }
        finally
        {
            picture.IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RemoveAsync(BrandAssetViewModel picture)
    {
        // Also covers a null command parameter; a picture that has nothing to remove is ignored
        // silently.
        if (picture is null || !picture.HasPicture)
        {
            return;
        }

        try
        {
            var result = await _church.ClearAsync(picture.Asset).ConfigureAwait(true);
            if (result.IsFailure)
            {
                ErrorMessage = ErrorText.For(result.Error!);
                return;
            }

            await ShowAsync(_church.Current).ConfigureAwait(true);
            ErrorMessage = null;
            StatusMessage = Text.Format("Account_Removed", BrandNames.Name(picture.Asset));
            SettingsLog.BrandPictureChanged(_logger, picture.Asset);
        }
        catch (Exception exception)
        {
            SettingsLog.SettingsFailed(_logger, exception);
            ErrorMessage = Text.Get("Account_RemoveFailed");
        }
    }

    private async Task LoadAsync()
    {
        try
        {
            // Awaits resume on the calling context, so the property changes that follow are raised
            // there.
            var profile = await _church.LoadAsync().ConfigureAwait(true);
            await ShowAsync(profile).ConfigureAwait(true);
            ErrorMessage = null;

            // What is already known is shown at once; what the set-up worked out
            // afterwards is shown when it reports.
            ShowName();

            var details = await _details.LoadAsync().ConfigureAwait(true);
            // On failure the name shown a moment earlier stays on screen and only the error text
            // is set.
            if (details.IsSuccess)
            {
                ShowName();
            }
            else
            {
                ErrorMessage = ErrorText.For(details.Error!);
            }
        }
        catch (Exception exception)
        {
            SettingsLog.SettingsFailed(_logger, exception);
            ErrorMessage = Text.Get("Account_ReadFailed");
        }
    }

    /// <summary>
    /// Starts every picture's refresh at once, each with the store's resolved path and size for its
    /// asset, and completes when all of them have finished.
    /// </summary>
    private Task ShowAsync(ChurchProfile profile)
        => Task.WhenAll(Pictures.Select(picture =>
            picture.ShowAsync(_church.ResolvePath(picture.Asset), _church.SizeOf(picture.Asset))));

    private void ShowName()
    {
        // For example, null gives "—" with HasLicensee false, "  " gives the NotSet text with
        // HasLicensee false, and "Grace" gives "Grace" with HasLicensee true.
        var name = _details.Name;
        HasLicensee = !string.IsNullOrWhiteSpace(name);
        LicensedTo = name is null
            ? NotKnown
            : string.IsNullOrWhiteSpace(name) ? NotSet : name;
    }

    /// <summary>
    /// Changes raised by the record itself get the same name mapping as the load does.
    /// </summary>
    private void OnDetailsChanged(object? sender, EventArgs e) => ShowName();
}
