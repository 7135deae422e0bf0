using Miletec.Core.Songs;

namespace Miletec.Features.Songs.Editor;

/// <summary>
/// The asks the song feature makes of UI it can't own itself — the new-song, metadata,
/// slide-text and playlist-name dialogs and confirmation modals. These live in the
/// presentation layer, so the feature gets them through this abstraction.
/// </summary>
public interface ISongDialogs
{
    /// <summary>
    /// Shows the "new song" dialog; returns the new song, or <c>null</c> when cancelled.
    /// </summary>
    NewSong? RequestNewSong(PastedSong? pasted);

    /// <summary>
    /// The song-metadata dialog for <paramref name="song"/>; returns the edited draft,
    /// or <c>null</c> when cancelled.
    /// </summary>
    SongDraft? RequestSongEdit(Song song);

    /// <summary>
    /// The verse-text modal for slide <paramref name="number"/>, pre-filled with
    /// <paramref name="currentText"/>; returns the edited text or <c>null</c> if cancelled.
    /// </summary>
    string? RequestSlideText(int number, string currentText);

    /// <summary>Confirms a destructive edit with a modal dialog; <c>true</c> on the confirm button.</summary>
    bool Confirm(string title, string message, string confirmLabel);

    /// <summary>
    /// The playlist naming dialog — pre-filled with <paramref name="existingName"/> when
    /// renaming — or <c>null</c> if cancelled.
    /// </summary>
    string? RequestPlaylistName(string? existingName = null);
}
