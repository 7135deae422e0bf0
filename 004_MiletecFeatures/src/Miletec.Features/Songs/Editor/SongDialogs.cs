using Miletec.Core.Abstractions;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using System.Windows;

namespace Miletec.Features.Songs.Editor;

/// <summary>
/// The outcome of asking for a song to create.
/// </summary>
/// <remarks>
/// <para>
/// Carries the intent as well as the draft, because "save" and "save and show now" differ only
/// in what the caller does next.
/// </para>
/// </remarks>
public sealed record NewSong(SongDraft Draft, bool ShowAtOnce);

/// <summary>
/// Opens the song editor and the song prompts.
/// </summary>
public sealed class SongDialogs : ISongDialogs
{
    private readonly Func<SongEditorViewModel> _editorViewModel;
    private readonly IDialogService _dialogs;
    private readonly IWindowChrome _chrome;

    public SongDialogs(Func<SongEditorViewModel> editorViewModel, IDialogService dialogs, IWindowChrome chrome)
    {
        _editorViewModel = editorViewModel ?? throw new ArgumentNullException(nameof(editorViewModel));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _chrome = chrome ?? throw new ArgumentNullException(nameof(chrome));
    }

    /// <inheritdoc />
    public NewSong? RequestNewSong(PastedSong? pasted)
    {
        SongEditorViewModel viewModel = _editorViewModel();
        if (pasted is not null)
        {
            viewModel.LoadFrom(pasted);
        }

        // The result is null when the window is not accepted, or when no draft was produced. Draft
        // is set only by a successful save.
        return Show(viewModel) && viewModel.Draft is { } draft ? new NewSong(draft, viewModel.ShowAtOnce) : null;
    }

    /// <inheritdoc />
    public SongDraft? RequestSongEdit(Song song)
    {
        ArgumentNullException.ThrowIfNull(song);

        SongEditorViewModel viewModel = _editorViewModel();
        viewModel.LoadFrom(song);

        // Cancelling leaves Draft null, so the caller gets null either way.
        return Show(viewModel) ? viewModel.Draft : null;
    }

    /// <inheritdoc />
    public string? RequestSlideText(int number, string currentText)
    {
        // A multi-line prompt, sized for a slide's text.
        TextPromptViewModel prompt = new(
            Text.Format("SongEdit_SlideTitle", number),
            Text.Get("SongEdit_SlideLabel"),
            Text.Get("SongEdit_SaveSlide"),
            initialValue: currentText,
            maxLength: SongValidation.MaxLyricsLength,
            isMultiline: true);

        // The prompt is owned by the main window when there is one. Owner stays null when there is
        // no application.
        TextPromptWindow prompter = new(prompt, _chrome) { Owner = Application.Current?.MainWindow };
        // ShowDialog returns bool?. Only true counts as accepted, so closing the window or false
        // gives null.
        return prompter.ShowDialog() == true ? prompt.AcceptedValue : null;
    }

    /// <inheritdoc />
    public bool Confirm(string title, string message, string confirmLabel) =>
        _dialogs.Confirm(title, message, confirmLabel);

    /// <inheritdoc />
    public string? RequestPlaylistName(string? existingName = null) =>
        _dialogs.RequestText(
            string.IsNullOrWhiteSpace(existingName) ? Text.Get("Playlist_New") : Text.Get("Playlist_Rename"),
            Text.Get("Playlist_NameLabel"),
            string.IsNullOrWhiteSpace(existingName) ? Text.Get("Common_Create") : Text.Get("Common_Rename"),
            existingName,
            maxLength: PlaylistValidation.MaxNameLength);

    private bool Show(SongEditorViewModel viewModel)
    {
        SongEditorWindow window = new(viewModel, _chrome)
        {
            Owner = Application.Current?.MainWindow,
        };

        return window.ShowDialog() == true;
    }
}
