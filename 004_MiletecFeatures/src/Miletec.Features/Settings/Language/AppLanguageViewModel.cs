namespace Miletec.Features.Settings.Language;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Core.Localization;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Dialogs;
using Text = Miletec.Features.Shared.Localization.Text;

/// <summary>
/// The "Language" section: lets the user choose which language the app's interface is shown in, and restarts it, when asked,
/// so the whole of the screen picks that choice up.
/// </summary>
/// <remarks>
/// The language is stored, and the interface takes it up on a fresh start.
/// </remarks>
public sealed partial class AppLanguageViewModel : ObservableObject
{
    private readonly IUiLanguageStore _store;
    private readonly IApplicationRestart _restart;
    private readonly IDialogService _dialogs;
    private readonly ILogger<AppLanguageViewModel> _logger;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UseCommand))]
    private UiLanguage _selected;

    [ObservableProperty]
    private string _status;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UseCommand))]
    private bool _isBusy;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppLanguageViewModel"/> class.
    /// </summary>
    /// <param name="store">The language store.</param>
    /// <param name="restart">Restarts the application.</param>
    /// <param name="dialogs">The message-box adapter.</param>
    /// <param name="logger">The settings logger.</param>
    public AppLanguageViewModel(
        IUiLanguageStore store,
        IApplicationRestart restart,
        IDialogService dialogs,
        ILogger<AppLanguageViewModel> logger)
    {
        this._store = store ?? throw new ArgumentNullException(nameof(store));
        this._restart = restart ?? throw new ArgumentNullException(nameof(restart));
        this._dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));

        this._selected = this._store.Chosen;
        this._status = this.Describe();
    }

    /// <summary>Gets the languages to offer, in the order they are drawn.</summary>
    public IReadOnlyList<UiLanguage> Languages => UiLanguage.All;

    /// <summary>Gets a value indicating whether the next start will be in a language the app is not running in today.</summary>
    public bool NeedsRestart => this._store.Chosen != this._store.Current;

    [RelayCommand(CanExecute = nameof(CanUse))]
    private async Task UseAsync()
    {
        var language = this.Selected;
        this.IsBusy = true;
        try
        {
            var saved = await this._store.SaveAsync(language, CancellationToken.None).ConfigureAwait(true);
            if (saved.IsFailure)
            {
                this.ErrorMessage = Text.Get("AppLanguage_SaveFailed");
                return;
            }

            this.ErrorMessage = null;
            this.Status = this.Describe();

            // The interface itself changes with the next start, so the Restart button has to light up now.
            this.OnPropertyChanged(nameof(this.NeedsRestart));
            this.RestartCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            SettingsLog.SettingsFailed(this._logger, ex);
            this.ErrorMessage = Text.Get("AppLanguage_SaveFailed");
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    private bool CanUse() => !this.IsBusy && this.Selected != this._store.Chosen;

    [RelayCommand(CanExecute = nameof(NeedsRestart))]
    private void Restart()
    {
        try
        {
            // Restarting closes the app, so it is confirmed first.
            if (!this._dialogs.Confirm(
                    Text.Get("AppLanguage_RestartTitle"),
                    Text.Get("AppLanguage_RestartMessage"),
                    Text.Get("AppLanguage_RestartConfirm")))
            {
                return;
            }

            SettingsLog.RestartingForLanguage(this._logger, this._store.Chosen.Code);
            if (!this._restart.Restart())
            {
                this.ErrorMessage = Text.Get("AppLanguage_RestartFailed");
            }
        }
        catch (Exception ex)
        {
            SettingsLog.SettingsFailed(this._logger, ex);
            this.ErrorMessage = Text.Get("AppLanguage_RestartFailed");
        }
    }

    /// <summary>
    /// Words what the label beside the control stands for.
    /// </summary>
    /// <returns>
    /// Which language the app is running in, or - while the next start is to be in another - which language that is, each
    /// by its native name.
    /// </returns>
    private string Describe() => this.NeedsRestart
        ? Text.Format("AppLanguage_Pending", this._store.Chosen.NativeName)
        : Text.Format("AppLanguage_Current", this._store.Current.NativeName);
}
