using System.ComponentModel.DataAnnotations;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Core.Abstractions;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Songs.Editor;

/// <summary>The song dialog — one screen for adding or editing.</summary>
/// <remarks>
/// Two ways in. <see cref="LoadFrom(PastedSong)"/> fills the blank dialog with the
/// song just pasted. It is still a new song. <see cref="LoadFrom(Song)"/> replaces
/// the form outright with a song to change.
///
/// The string fields are the form's truth. Tempo is checked by the attached
/// <see cref="ValidateTempo"/> rule, and <see cref="SongValidation"/> turns the
/// strings into what is stored when the song is saved.
/// </remarks>
public sealed partial class SongEditorViewModel : ObservableValidator
{
    public SongEditorViewModel(IClipboard clipboard)
    {
        _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));

        // Keep the save buttons in step with the validation errors.
        ErrorsChanged += (_, _) =>
            {
                // Errors can change without a property change, through ValidateAllProperties or
                // ClearErrors. Refreshing on ErrorsChanged keeps both buttons in step anyway.
                SaveCommand.NotifyCanExecuteChanged();
                SaveAndShowCommand.NotifyCanExecuteChanged();
            };
    }

    public bool IsEditing { get; private set; }

    public long? SongId { get; private set; }

    public string WindowTitle
    {
        get { return IsEditing ? Text.Get("Songs_Edit") : Text.Get("Songs_Add"); }
    }

    /// <summary>
    /// The save button's label: saving the changes when editing, saving a new song
    /// otherwise.
    /// </summary>
    public string SaveLabel
    {
        get { return IsEditing ? Text.Get("SongEdit_SaveChanges") : Text.Get("SongEdit_SaveOnly"); }
    }

    public string Hint
    {
        get
        {
            if (IsEditing)
            {
                return Text.Get("SongEdit_HintEditing");
            }

            // Tell the person what they are looking at: a song that was just
            // pasted, or a blank dialog waiting for one.
            return WasPasted ? Text.Get("SongEdit_HintPasted") : Text.Get("SongEdit_HintNew");
        }
    }

    /// <summary>
    /// Whether this song can go up on the screen the moment it is saved. Only a
    /// new song can.
    /// </summary>
    public bool CanShowAtOnce
    {
        get { return !IsEditing; }
    }

    /// <summary>
    /// Start a new song from what was pasted — the same form, filled in, still a
    /// save to be pressed.
    /// </summary>
    public void LoadFrom(PastedSong pasted)
    {
        ArgumentNullException.ThrowIfNull(pasted);

        // This sets neither IsEditing nor SongId, so the song is still new. Only Title and Lyrics
        // are filled, and the other fields keep what they held.
        Fill(pasted);
    }

    /// <summary>
    /// Whether the dialog was filled by a paste, so its hint can say so.
    /// </summary>
    public bool WasPasted { get; private set; }

    /// <summary>
    /// Switch the same dialog from adding to editing, replacing what was typed.
    /// </summary>
    public void LoadFrom(Song song)
    {
        ArgumentNullException.ThrowIfNull(song);

        SongId = song.Id;
        // Hint checks IsEditing first, so a WasPasted flag left set from a paste is never shown.
        IsEditing = true;

        Title = song.Title;
        Lyrics = song.Lyrics;
        Author = song.Author ?? string.Empty;
        // The invariant culture keeps the tempo text independent of the user's locale.
        Tempo = song.Tempo?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        Chord = song.Chord ?? string.Empty;
        Notes = song.Notes ?? string.Empty;

        // These properties derive from IsEditing, which raises no change of its own.
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(SaveLabel));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(CanShowAtOnce));

        // Editing an existing song is not "starting over", so refresh the buttons
        // that are only valid while adding.
        ResetCommand.NotifyCanExecuteChanged();
        // Both commands use CanStartOver, which turns false once IsEditing is set.
        PasteAgainCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The window listens for this to set its DialogResult and close.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>The song being asked for — valid only after a save.</summary>
    public SongDraft? Draft { get; private set; }

    /// <summary>
    /// True when this new song should also go up on the screen the moment it is
    /// saved — the "Save and show" button, rather than "Save".
    /// </summary>
    public bool ShowAtOnce { get; private set; }

    /// <summary>
    /// Reached from the <see cref="CustomValidationAttribute"/> on the tempo field.
    /// </summary>
    public static ValidationResult? ValidateTempo(string? tempo, ValidationContext context)
    {
        var parsed = SongValidation.ParseTempo(tempo);

        return parsed.IsSuccess
            ? ValidationResult.Success
            : new ValidationResult(ErrorText.For(parsed.Error));
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        Accept(showAtOnce: false);
    }

    [RelayCommand(CanExecute = nameof(CanSaveAndShow))]
    private void SaveAndShow()
    {
        Accept(showAtOnce: true);
    }

    [RelayCommand]
    private void Cancel()
    {
        // Draft is cleared, so a cancel never hands back a draft.
        Draft = null;
        ShowAtOnce = false;
        CloseRequested?.Invoke(this, false);
    }

    /// <summary>
    /// Empty the form and start over.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartOver))]
    private void Reset()
    {
        Empty();

        Refilled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Empty the form and take what is on the clipboard once more.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartOver))]
    private void PasteAgain()
    {
        Empty();

        var pasted = LyricPaste.From(_clipboard);
        if (pasted.IsSuccess)
        {
            Fill(pasted.Value);
        }
        else
        {
            // A failed paste leaves the form emptied, with the reason shown.
            ErrorMessage = ErrorText.For(pasted.Error);
        }

        Refilled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The form was refilled. The window plays a short fade when it hears this.
    /// </summary>
    public event EventHandler? Refilled;

    [ObservableProperty]
    private string? _errorMessage;

    // ---- Clearing and filling ------------------------------------------

    private void Empty()
    {
        Title = string.Empty;
        Lyrics = string.Empty;
        Author = string.Empty;
        Tempo = string.Empty;
        Chord = string.Empty;
        Notes = string.Empty;

        WasPasted = false;
        ErrorMessage = null;
        // Emptying Title and Lyrics validates them and records required errors. Clearing them
        // afterwards keeps a fresh form free of errors.
        ClearErrors();
        OnPropertyChanged(nameof(Hint));
    }

    private void Fill(PastedSong pasted)
    {
        Title = pasted.Title;
        Lyrics = pasted.Lyrics;

        WasPasted = true;
        OnPropertyChanged(nameof(Hint));
    }

    private bool CanStartOver()
    {
        return !IsEditing;
    }

    // ---- Saving ---------------------------------------------------------

    private void Accept(bool showAtOnce)
    {
        // Fields the user never touched have not been validated yet, so all of them are checked
        // here.
        ValidateAllProperties();

        if (HasErrors)
        {
            ErrorMessage = Text.Get("SongEdit_FixFields");
            return;
        }

        // Passing the attributes is not enough. CreateDraft can still refuse the strings, and its
        // error is shown instead.
        var created = SongValidation.CreateDraft(Title, Lyrics, Author, Tempo, Chord, Notes);
        if (created.IsFailure)
        {
            ErrorMessage = ErrorText.For(created.Error);
            return;
        }

        Draft = created.Value;
        ShowAtOnce = showAtOnce;
        ErrorMessage = null;
        CloseRequested?.Invoke(this, true);
    }

    private bool CanSave()
    {
        // Title and lyrics must be non-blank even before any validation has run.
        return !HasErrors && !string.IsNullOrWhiteSpace(Title) && !string.IsNullOrWhiteSpace(Lyrics);
    }

    private bool CanSaveAndShow()
    {
        return CanShowAtOnce && CanSave();
    }

    // ---- Fields --------------------------------------------------------

    private readonly IClipboard _clipboard;

    /// <summary>
    /// With AllowEmptyStrings false, a whitespace-only title also counts as missing.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyCanExecuteChangedFor(nameof(SaveAndShowCommand))]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_TitleRequired), ErrorMessageResourceType = typeof(ValidationWords))]
    [MaxLength(SongValidation.MaxTitleLength, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_TitleTooLong), ErrorMessageResourceType = typeof(ValidationWords))]
    private string _title = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyCanExecuteChangedFor(nameof(SaveAndShowCommand))]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_LyricsRequired), ErrorMessageResourceType = typeof(ValidationWords))]
    [MaxLength(SongValidation.MaxLyricsLength, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_LyricsTooLong), ErrorMessageResourceType = typeof(ValidationWords))]
    private string _lyrics = string.Empty;

    /// <summary>
    /// The remaining fields refresh only SaveCommand here. SaveAndShowCommand follows them through
    /// the ErrorsChanged handler.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [MaxLength(SongValidation.MaxAuthorLength, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_AuthorTooLong), ErrorMessageResourceType = typeof(ValidationWords))]
    private string _author = string.Empty;

    /// <summary>
    /// Tempo stays a string in the form. ValidateTempo decides what is acceptable through
    /// SongValidation.ParseTempo.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [CustomValidation(typeof(SongEditorViewModel), nameof(ValidateTempo))]
    private string _tempo = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [MaxLength(SongValidation.MaxChordLength, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_ChordTooLong), ErrorMessageResourceType = typeof(ValidationWords))]
    private string _chord = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [MaxLength(SongValidation.MaxNotesLength, ErrorMessageResourceName = nameof(ValidationWords.SongEdit_NotesTooLong), ErrorMessageResourceType = typeof(ValidationWords))]
    private string _notes = string.Empty;
}
