using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Language;
using Miletec.Core.Primitives;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Text = Miletec.Features.Shared.Localization.Text;

namespace Miletec.Features.Settings.Language;

/// <summary>
/// The writing table editor. The rows are what Miletec turns into Tamil: a typed "th" comes out as
/// "த". The editor lists those rows, edits them freely, and refuses to keep two rows answering to
/// the same typed letters or a row the table does not accept.
///
/// A writer can try the table before it is saved: text typed in Tanglish shows below the list at
/// once, written in Tamil.
/// </summary>
public sealed partial class LanguageSettingsViewModel : ObservableObject, ISettingsGroup
{
  private const int MaxLines = TanglishTable.MaxRules;

  private readonly ITanglishTableStore _store;
  private readonly IDialogService _dialogs;
  private readonly ILogger<LanguageSettingsViewModel> _logger;

  private bool _loaded;
  private bool _showing;

  public LanguageSettingsViewModel(
    ITanglishTableStore store,
    AppLanguageViewModel appLanguage,
    IDialogService dialogs,
    ILogger<LanguageSettingsViewModel> logger)
  {
    AppLanguage = appLanguage ?? throw new System.ArgumentNullException(nameof(appLanguage));
    _store = store ?? throw new System.ArgumentNullException(nameof(store));
    _dialogs = dialogs ?? throw new System.ArgumentNullException(nameof(dialogs));
    _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
    // Each row is hooked as it arrives through this handler, so edits inside a row reach the
    // preview as well as adds and removes.
    Lines.CollectionChanged += OnLinesChanged;
  }

  public AppLanguageViewModel AppLanguage { get; }

  public string Title { get; } = Text.Get("Settings_Language");

  public string Purpose { get; } = Text.Get("Language_Purpose");

  public string TableNote { get; } = Text.Get("Language_TableNote");

  public ObservableCollection<TanglishLineViewModel> Lines { get; } = new();

  /// <summary>How full the table is, out of the most it keeps - one thing the writer must know
  /// before adding a row rather than after.</summary>
  public string CountLabel => Text.Format("Language_Count", Lines.Count, MaxLines);

  [ObservableProperty]
  private string _tryText = "Naanum En Veedum";

  [ObservableProperty]
  private string _tryResult = string.Empty;

  /// <summary>True while nothing is being read, saved or reset; Save and Reset are offered only
  /// then.</summary>
  public bool IsIdle => !IsBusy;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsIdle))]
  [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
  [NotifyCanExecuteChangedFor(nameof(ResetCommand))]
  private bool _isBusy;

  [ObservableProperty]
  private string? _errorMessage;

  [ObservableProperty]
  private string? _statusMessage;

  /// <inheritdoc/>
  public void Opened()
  {
    // Set before the read starts, so opening again never starts a second read, even after a failed
    // one.
    if (_loaded) return;
    _loaded = true;
    // Not awaited; LoadAsync catches every exception itself and reports it through ErrorMessage.
    _ = LoadAsync();
  }

  [RelayCommand(CanExecute = nameof(CanAddLine))]
  private void AddLine()
  {
    Lines.Insert(0, new TanglishLineViewModel(string.Empty, string.Empty));
  }

  // The table is bounded, so a row that could not be kept is not offered either.
  private bool CanAddLine() => Lines.Count < MaxLines;

  [RelayCommand]
  private void RemoveLine(TanglishLineViewModel? line)
  {
    if (line is not null) Lines.Remove(line);
  }

  [RelayCommand(CanExecute = nameof(IsIdle))]
  private async Task SaveAsync()
  {
    var table = Check();
    if (table.IsFailure)
    {
      ErrorMessage = table.Error.Message;
      StatusMessage = null;
      return;
    }

    // Busy is taken only after the rows pass the check, so a rejected save never disables Save and
    // Reset.
    IsBusy = true;
    try
    {
      // Resumes on the calling context because the properties set below are bound to the view.
      var saved = await _store.SaveAsync(table.Value, CancellationToken.None).ConfigureAwait(true);
      if (saved.IsFailure)
      {
        ErrorMessage = ErrorText.For(saved.Error);
        StatusMessage = null;
        return;
      }

      // Show clears StatusMessage through Edited, so the saved message has to be set after it.
      Show(table.Value);
      ErrorMessage = null;
      StatusMessage = Text.Get("Language_Saved");
      SettingsLog.TanglishSaved(_logger);
    }
    catch (System.Exception x)
    {
      SettingsLog.SettingsFailed(_logger, x);
      ErrorMessage = Text.Get("Language_SaveFailed");
      StatusMessage = null;
    }
    finally
    {
      IsBusy = false;
    }
  }

  [RelayCommand(CanExecute = nameof(IsIdle))]
  private async Task ResetAsync()
  {
    try
    {
      // Throws every rule away, so asked first. Busy is taken only once the writer has said yes.
      if (!_dialogs.Confirm(
        Text.Get("Language_ResetTitle"), Text.Get("Language_ResetMessage"), Text.Get("Language_ResetConfirm")))
        return;

      IsBusy = true;
      var removed = await _store.ResetAsync(CancellationToken.None).ConfigureAwait(true);
      if (removed.IsFailure)
      {
        ErrorMessage = ErrorText.For(removed.Error);
        StatusMessage = null;
        return;
      }

      // The editor is filled from the built-in default rather than read back from the store.
      Show(TanglishTable.Default);
      ErrorMessage = null;
      StatusMessage = Text.Get("Language_ResetDone");
      SettingsLog.TanglishReset(_logger);
    }
    catch (System.Exception x)
    {
      SettingsLog.SettingsFailed(_logger, x);
      ErrorMessage = Text.Get("Language_ResetFailed");
      StatusMessage = null;
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>Checks every row the writer has in hand and builds the table from them. The first
  /// row that does not pass is named, with where it stands.</summary>
  private Result<TanglishTable> Check()
  {
    // Two rows count as repeats only when their checked typed letters match exactly, case
    // included.
    var seen = new HashSet<string>(System.StringComparer.Ordinal);
    var rows = new List<(string Typed, string Tamil)>(Lines.Count);
    for (var i = 0; i < Lines.Count; i++)
    {
      var line = Lines[i];
      var row = TanglishTable.CheckRule(line.Typed, line.Tamil);
      var error = row.IsFailure ? row.Error
        : !seen.Add(row.Value.Typed) ? TanglishTable.TypedRepeated
        : (Error?)null;
      // Row numbers are counted from 1 for the writer, so the third row shown is reported as 3.
      if (error is { } o) return Result<TanglishTable>.Failure(new Error(
        o.Code, Text.Format("Language_LineError", i + 1, ErrorText.For(o))));
      rows.Add((line.Typed, line.Tamil));
    }

    return TanglishTable.Create(rows);
  }

  private async Task LoadAsync()
  {
    IsBusy = true;
    try
    {
      var table = await _store.GetAsync(CancellationToken.None).ConfigureAwait(true);
      Show(table);
      ErrorMessage = null;
    }
    catch (System.Exception x)
    {
      SettingsLog.SettingsFailed(_logger, x);
      ErrorMessage = Text.Get("Language_ReadFailed");
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>Puts the table's rules in the editor. Per-row edit handling is suppressed while
  /// filling, and the preview is refreshed once afterwards.</summary>
  private void Show(TanglishTable table)
  {
    // Rows added during filling skip Edited one by one, so the whole table is checked once rather
    // than once per row.
    _showing = true;
    try
    {
      Lines.Clear();
      foreach (var rule in table.Rules)
        Lines.Add(new TanglishLineViewModel(rule.Typed, rule.Tamil));
    }
    finally
    {
      _showing = false;
    }

    Edited();
  }

  private void OnLinesChanged(object? sender, NotifyCollectionChangedEventArgs e)
  {
    if (e.NewItems is not null)
      foreach (TanglishLineViewModel line in e.NewItems)
        line.PropertyChanged += OnLineChanged;

    // Rows removed one at a time stop feeding the preview here.
    if (e.OldItems is not null)
      foreach (TanglishLineViewModel line in e.OldItems)
        line.PropertyChanged -= OnLineChanged;

    OnPropertyChanged(nameof(CountLabel));
    // Adding depends on the row count, so the command is re-queried whenever the list changes.
    AddLineCommand.NotifyCanExecuteChanged();
    if (!_showing) Edited();
  }

  private void OnLineChanged(object? sender, PropertyChangedEventArgs e)
  {
    // Only the two parts of a rule affect the table; opening or closing the picker does not re-run
    // the check.
    if (e.PropertyName is nameof(TanglishLineViewModel.Typed) or nameof(TanglishLineViewModel.Tamil))
      Edited();
  }

  /// <summary>Anything the writer changes clears the status message and reads what the writer has
  /// in hand again.</summary>
  private void Edited()
  {
    if (!_showing) StatusMessage = null;
    Preview();
  }

  partial void OnTryTextChanged(string value) => Preview();

  private void Preview()
  {
    var table = Check();
    // The preview is given only when every row passes, so one bad row hides the preview until it
    // is fixed.
    TryResult = table.IsSuccess ? table.Value.ToTamil(TryText) : Text.Get("Language_FixToSee");
  }
}

/// <summary>
/// One row of the writing table: what the writer types, and the Tamil that comes of it. The Tamil
/// can be chosen from a picker instead of typed.
/// </summary>
public sealed partial class TanglishLineViewModel : ObservableObject
{
  [ObservableProperty]
  private string _typed;

  [ObservableProperty]
  private string _tamil;

  /// <summary>Whether the letter picker is open for this row.</summary>
  [ObservableProperty]
  private bool _isPicking;

  public TanglishLineViewModel(string typed, string tamil)
  {
    // Null is kept as an empty string, so Check never reads a null Typed or Tamil.
    _typed = typed ?? string.Empty;
    _tamil = tamil ?? string.Empty;
  }

  [RelayCommand]
  private void OpenPicker() => IsPicking = true;

  /// <summary>Writes the picked letter, if any, into the row's Tamil and closes the picker.</summary>
  [RelayCommand]
  private void Pick(string? letter)
  {
    // A null or empty pick leaves the Tamil as it was, but the picker still closes.
    if (!string.IsNullOrEmpty(letter)) Tamil = letter;
    IsPicking = false;
  }
}
