using System.ComponentModel.DataAnnotations;

using CommunityToolkit.Mvvm.ComponentModel;

using CommunityToolkit.Mvvm.Input;

using Miletec.Features.Shared.Localization;



namespace Miletec.Features.Shared.Dialogs;



/// <summary>

/// The tiny view model behind <see cref="TextPromptWindow"/>: one captioned box, its

/// validation, and nothing else.

/// </summary>

/// <remarks>

/// The length rule is checked by <see cref="ValidateLength"/> rather than a fixed-length

/// attribute: the figure comes from the caller that knows the column's size.

/// </remarks>

public sealed partial class TextPromptViewModel : ObservableValidator

{

    /// <summary>
    /// Throws on a null caption or a maxLength below 1. A null initialValue starts the box empty.
    /// </summary>
    public TextPromptViewModel(string title, string label, string saveLabel, string initialValue, int maxLength, bool isMultiline = false)

    {

        ArgumentNullException.ThrowIfNull(title);

        ArgumentNullException.ThrowIfNull(label);

        ArgumentNullException.ThrowIfNull(saveLabel);

        ArgumentOutOfRangeException.ThrowIfLessThan(maxLength, 1);



        Title = title;

        Label = label;

        SaveLabel = saveLabel;

        MaxLength = maxLength;

        IsMultiline = isMultiline;



        // Save waits on a valid value, so the command has to be asked again after every round

        // of validation as well as every edit.

        ErrorsChanged += (_, _) => SaveCommand.NotifyCanExecuteChanged();



        // Assigned after the hook above. An empty start equals the field's default, so no
        // validation runs and no error shows until the user types. CanSave still blocks Save.
        Value = initialValue ?? string.Empty;

    }



    public event EventHandler<bool> CloseRequested;



    public string Title { get; }



    public string Label { get; }



    public string SaveLabel { get; }



    public int MaxLength { get; }



    /// <summary>Whether the box should grow to take a few lines of text.</summary>

    public bool IsMultiline { get; }



    /// <summary>What was keyed, once Save has succeeded; nothing until then.</summary>

    public string AcceptedValue { get; private set; }



    /// <summary>Checks the box's text is no longer than the caption allows.</summary>

    /// <param name="value">What is in the box; null or empty is for the <see cref="RequiredAttribute"/> to refuse rather than this rule.</param>

    /// <param name="context">The validation context, whose instance is the view model being checked.</param>

    /// <returns>Success when the text fits, or when <paramref name="context"/>'s instance is not a <see cref="TextPromptViewModel"/>.</returns>

    public static ValidationResult ValidateLength(string value, ValidationContext context)

    {

        ArgumentNullException.ThrowIfNull(context);



        // A null value, or an instance of another type, passes. Only a string longer than the
        // limit fails: with MaxLength 200, 201 characters fail.
        if (context.ObjectInstance is not TextPromptViewModel model || value is null || value.Length <= model.MaxLength)

        {

            return ValidationResult.Success;

        }



        return new ValidationResult(Text.Format("Common_TooLong", model.MaxLength));

    }



    [ObservableProperty]

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Localization.ValidationWords), ErrorMessageResourceName = nameof(Localization.ValidationWords.Common_Required))]

    [CustomValidation(typeof(TextPromptViewModel), nameof(ValidateLength))]

    [NotifyDataErrorInfo]

    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]

    private string _value = string.Empty;



    [ObservableProperty]

    private string _errorMessage;



    [RelayCommand(CanExecute = nameof(CanSave))]

    private void Save()

    {

        // Validated again before accepting, because CanSave only reflects errors already found. If
        // errors remain, the prompt stays open.
        ValidateAllProperties();

        if (HasErrors)

        {

            return;

        }



        AcceptedValue = Value;

        ErrorMessage = null;

        CloseRequested?.Invoke(this, true);

    }



    [RelayCommand]

    private void Cancel()

    {

        // Cleared so that a reused model never reports an earlier save after a cancel.
        AcceptedValue = null;

        CloseRequested?.Invoke(this, false);

    }



    /// <summary>
    /// Blank text blocks Save even before any validation has run, which covers the empty start.
    /// </summary>
    private bool CanSave() => !HasErrors && !string.IsNullOrWhiteSpace(Value);

}
