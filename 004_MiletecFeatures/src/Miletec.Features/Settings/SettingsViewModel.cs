using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Features.Settings.Account;
using Miletec.Features.Settings.Language;
using Miletec.Features.Settings.RemoteControl;
using Miletec.Features.Settings.SignIn;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Settings;

/// <summary>
/// The Settings groups: a list of groups and one group open at a time beside it.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// The section header across the top of the screen.
    /// </summary>
    public string Title { get; } = Text.Get("Nav_Settings");

    /// <summary>
    /// The group list, registration order — which is the order the list draws them in.
    /// </summary>
    public ObservableCollection<SettingsGroupViewModel> Groups { get; }

    /// <summary>Initializes a new instance of the <see cref="SettingsViewModel" /> class.</summary>
    public SettingsViewModel(
        AccountSettingsViewModel account,
        SignInSettingsViewModel signIn,
        RemoteControlSettingsViewModel remote,
        LanguageSettingsViewModel language)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(signIn);
        ArgumentNullException.ThrowIfNull(remote);
        ArgumentNullException.ThrowIfNull(language);

        Groups = new ObservableCollection<SettingsGroupViewModel>
        {
            new("account", Text.Get("Settings_Account"), account, "\uE77B"),
            new("sign-in", Text.Get("Settings_SignIn"), signIn, "\uE72E"),
            new("remote", Text.Get("Settings_Remote"), remote, "\uE8EA"),
            new("language", Text.Get("Settings_Language"), language, "\uE774"),
        };

        // The first group is open at first.
        Open(Groups[0]);
    }

    /// <summary>
    /// Opens a group: marks it as the active one, makes it the open group and tells it that
    /// it was opened.
    /// </summary>
    [RelayCommand]
    private void Open(SettingsGroupViewModel? group)
    {
        if (group is null)
        {
            return;
        }

        foreach (var other in Groups)
        {
            other.IsActive = other == group;
        }

        ActiveGroup = group;
        group.Content.Opened();
    }

    /// <summary>
    /// The open group, or <c>null</c> while the screen has none.
    /// </summary>
    [ObservableProperty]
    private SettingsGroupViewModel? _activeGroup;
}
