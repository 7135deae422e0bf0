using CommunityToolkit.Mvvm.ComponentModel;
using Miletec.Core.Accounts;
using Miletec.Core.Updates;

namespace Miletec.Features.Shared.Accounts;

/// <summary>
/// The main window's notice line: the more urgent of what the account and the update check
/// need told, in <see cref="AccountWords.Notice"/>'s words.
/// </summary>
public sealed class AccountNoticeViewModel : ObservableObject
{
    private readonly IAccountAccess _account;
    private readonly IUpdateWatch _updates;

    public AccountNoticeViewModel(IAccountAccess account, IUpdateWatch updates)
    {
        _account = account ?? throw new ArgumentNullException(nameof(account));
        _updates = updates ?? throw new ArgumentNullException(nameof(updates));
        // Both sources feed one notice, so a change in either re-raises every property derived
        // from it.
        _account.Changed += (_, _) => Refresh();
        _updates.Changed += (_, _) => Refresh();
    }

    /// <summary>The notice shown, or <c>null</c> when there is nothing to say.</summary>
    public AccountNotice? Notice => UpdateNotice.MoreUrgent(_account.Notice, _updates.Notice);

    public bool HasNotice => Notice is not null;

    public bool IsCritical => Notice?.Level == AccountNoticeLevel.Critical;

    public string Message => Notice is { } notice ? AccountWords.Notice(notice) : string.Empty;

    private void Refresh()
    {
        OnPropertyChanged(nameof(Notice));
        OnPropertyChanged(nameof(HasNotice));
        OnPropertyChanged(nameof(IsCritical));
        OnPropertyChanged(nameof(Message));
    }
}
