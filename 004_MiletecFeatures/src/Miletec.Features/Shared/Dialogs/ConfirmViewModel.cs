using CommunityToolkit.Mvvm.ComponentModel;

using CommunityToolkit.Mvvm.Input;



namespace Miletec.Features.Shared.Dialogs;



/// <summary>

/// The tiny view model behind <see cref="ConfirmWindow"/>: wording in, a decision out.

/// </summary>

public sealed partial class ConfirmViewModel : ObservableObject

{

    public ConfirmViewModel(string title, string message, string confirmLabel, bool isAcknowledgement = false)

    {

        Title = title;

        Message = message;

        ConfirmLabel = confirmLabel;

        // An acknowledgement has only one answer, so it reports that it cannot be declined.
        CanDecline = !isAcknowledgement;

    }



    public event EventHandler<bool> CloseRequested;



    public string Title { get; }



    public string Message { get; }



    public string ConfirmLabel { get; }



    /// <summary>

    /// Whether the dialog can be walked away from: a question can, an announcement cannot.

    /// </summary>

    public bool CanDecline { get; }



    /// <summary>
    /// With no window listening, both commands do nothing. The window turns the flag into its
    /// DialogResult.
    /// </summary>
    [RelayCommand]

    private void Confirm() => CloseRequested?.Invoke(this, true);



    [RelayCommand]

    private void Cancel() => CloseRequested?.Invoke(this, false);

}
