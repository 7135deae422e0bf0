using System.Collections.Generic;
using System.Globalization;
using Miletec.Core.Live;
using Miletec.Core.Primitives;
using Miletec.Core.Settings;
using Miletec.Core.Songs;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Songs.Editor;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Miletec.Features.Songs.Detail;

/// <summary>
/// The song you are looking at: its words, each slide, and the chance to put one
/// on screen. The slides can also be edited, duplicated and deleted here.
/// </summary>
public sealed partial class SongDetailViewModel : ObservableObject
{
    private readonly ISongRepository _repository;
    private readonly ILiveOutput _live;
    private readonly ISongDialogs _dialogs;
    private readonly ILogger<SongDetailViewModel> _logger;

    private CancellationTokenSource? _pending;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSong), nameof(MetaLabel), nameof(HasNotes))]
    public partial Song? Song { get; set; }

    [ObservableProperty]
    public partial SongSlide? SelectedSlide { get; set; }

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    private IReadOnlyList<SongSlide> _slides = [];

    public SongDetailViewModel(
        ISongRepository repository,
        ILiveOutput live,
        ISongDialogs dialogs,
        ILogger<SongDetailViewModel> logger)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _live = live ?? throw new ArgumentNullException(nameof(live));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Follow the audience: when the running list is showing this song, the slide it
        // moves to is the slide you are looking at.
        _live.Changed += (_, _) => FollowLive();
    }

    public bool HasSong => Song is not null;

    public IReadOnlyList<SongSlide> Slides
    {
        get => _slides;
        private set => SetProperty(ref _slides, value);
    }

    public string SlideCountLabel => Slides.Count == 1
        ? Text.Get("Songs_OneSlide")
        : Text.Format("Songs_Slides", Slides.Count);

    public bool HasNotes => !string.IsNullOrWhiteSpace(Song?.Notes);

    /// <summary>The muted line under the title - who wrote it and what it is played in.</summary>
    public string MetaLabel
    {
        get
        {
            if (Song is null) return string.Empty;

            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(Song.Author)) parts.Add(Song.Author);
            if (Song.Tempo is { } tempo)
                parts.Add(Text.Format("Songs_Bpm", tempo));
            if (!string.IsNullOrWhiteSpace(Song.Chord)) parts.Add(Song.Chord);

            return parts.Count > 0
                ? string.Join("   ·   ", parts)
                : Text.Get("Songs_NoDetails");
        }
    }

    partial void OnSongChanged(Song? value)
    {
        Slides = value is not null ? SlideSplitter.ForShowing(value.Lyrics) : [];
        SelectedSlide = Slides.Count > 0 ? Slides[0] : null;
        OnPropertyChanged(nameof(SlideCountLabel));
        FollowLive();
    }

    /// <summary>
    /// Puts the first slide of the open song on the audience screen. Called when this
    /// page opens, not on selection - a single click has to stay reversible, and
    /// rerouting the service on every arrow-key move through the slide list would not be.
    /// </summary>
    public bool ShowFirstSlideLive() => Slides.Count > 0 && Send(Slides[0]);

    [RelayCommand]
    private void GoLive(SongSlide? slide)
    {
        if (slide is not null) Send(slide);
    }

    /// <remarks>
    /// Shows the song on the audience screen at the slide, and selects that slide
    /// when it went through.
    /// </remarks>
    private bool Send(SongSlide slide)
    {
        var song = Song;
        if (song is null) return false;

        if (!_live.Show(song.Title, Slides, slide.Number)) return false;

        SelectedSlide = slide;
        SongsLog.SlideSentLive(_logger, song.Id, slide.Number);
        return true;
    }

    [RelayCommand]
    private async Task EditSlideAsync(SongSlide? slide)
    {
        if (slide is null || Song is not { } song) return;

        try
        {
            if (SlidesAreCut(song)) return;

            var edited = _dialogs.RequestSlideText(slide.Number, slide.Text);
            if (edited is null) return;

            var lyrics = SlideEdits.Replace(Slides, slide.Number, edited);

            // The edited text may make more than one slide, which moves the slides after it.
            var parts = SlideEdits.SlidesIn(edited);
            if (await SaveLyricsAsync(song, lyrics, number => SlideEdits.AfterReplace(number, slide.Number, parts), slide.Number))
                SongsLog.SlideEdited(_logger, song.Id, slide.Number);
        }
        catch (Exception ex)
        {
            SongsLog.SlideChangeFailed(_logger, song.Id, ex);
            ErrorMessage = Text.Get("Songs_SlideSaveFailed");
        }
    }

    [RelayCommand]
    private async Task DuplicateSlideAsync(SongSlide? slide)
    {
        if (slide is null || Song is not { } song) return;

        try
        {
            if (SlidesAreCut(song)) return;

            var lyrics = SlideEdits.Duplicate(Slides, slide.Number);
            if (await SaveLyricsAsync(song, lyrics, number => SlideEdits.AfterDuplicate(number, slide.Number), slide.Number + 1))
                SongsLog.SlideDuplicated(_logger, song.Id, slide.Number);
        }
        catch (Exception ex)
        {
            SongsLog.SlideChangeFailed(_logger, song.Id, ex);
            ErrorMessage = Text.Get("Songs_SlideDuplicateFailed");
        }
    }

    [RelayCommand]
    private async Task DeleteSlideAsync(SongSlide? slide)
    {
        if (slide is null || Song is not { } song) return;

        try
        {
            if (SlidesAreCut(song)) return;

            var lyrics = SlideEdits.Remove(Slides, slide.Number);

            // Land on the slide after the one removed, or the last one when that was it.
            var focus = Math.Max(Math.Min(slide.Number, Slides.Count - 1), 1);
            if (await SaveLyricsAsync(song, lyrics, number => SlideEdits.AfterRemove(number, slide.Number), focus))
                SongsLog.SlideDeleted(_logger, song.Id, slide.Number);
        }
        catch (Exception ex)
        {
            SongsLog.SlideChangeFailed(_logger, song.Id, ex);
            ErrorMessage = Text.Get("Songs_SlideDeleteFailed");
        }
    }

    /// <summary>
    /// The three slide commands all need the song's slides to split cleanly, so a
    /// song that does not is refused here - with the reason, where the page already speaks.
    /// </summary>
    private bool SlidesAreCut(Song song)
    {
        var cut = SongValidation.CheckSlides(song.Lyrics);
        if (cut.IsSuccess) return false;

        ErrorMessage = ErrorText.For(cut.Error);
        return true;
    }

    /// <summary>
    /// Saves new lyrics and keeps the screen and the audience together.
    /// </summary>
    /// <remarks>
    /// When the audience is showing this song, it is sent again with the new slides,
    /// on the slide it was showing as moved by the edit. A page that has moved on
    /// to another song is left as it is.
    /// </remarks>
    private async Task<bool> SaveLyricsAsync(Song song, Result<string> lyrics, Func<int, int> moved, int focus)
    {
        if (lyrics.IsFailure)
        {
            ErrorMessage = ErrorText.For(lyrics.Error);
            return false;
        }

        var draft = SongValidation.CreateDraft(
            song.Title,
            lyrics.Value,
            song.Author,
            song.Tempo?.ToString(CultureInfo.InvariantCulture),
            song.Chord,
            song.Notes);

        if (draft.IsFailure)
        {
            SongsLog.SlideChangeRefused(_logger, song.Id, draft.Error.Code);
            ErrorMessage = ErrorText.For(draft.Error);
            return false;
        }

        var saved = await _repository.UpdateAsync(song.Id, draft.Value);
        if (saved.IsFailure)
        {
            SongsLog.SlideChangeRefused(_logger, song.Id, saved.Error.Code);
            ErrorMessage = ErrorText.For(saved.Error);
            return false;
        }

        // The page only takes the result when it is still open on this song.
        if (Song?.Id != song.Id) return true;

        var showingNumber = IsShowingLive(song) ? _live.Current?.Number : null;

        ErrorMessage = null;
        Song = song with { Lyrics = draft.Value.Lyrics };
        SelectedSlide = SlideAt(focus);

        if (showingNumber is { } number && Slides.Count > 0)
            _live.Show(song.Title, Slides, Math.Clamp(moved(number), 1, Slides.Count));

        return true;
    }

    /// <summary>
    /// Whether the audience is looking at this song's current words, as opposed to
    /// showing it and then hand-editing the copy they got.
    /// </summary>
    private bool IsShowingLive(Song song)
    {
        if (_live.Current is not { } live
            || !string.Equals(live.SourceTitle, song.Title, StringComparison.Ordinal)) return false;

        var deck = _live.Deck;
        return deck.Count == Slides.Count
               && deck.Zip(Slides).All(pair => string.Equals(pair.First.Text, pair.Second.Text, StringComparison.Ordinal));
    }

    /// <summary>
    /// Puts the editor on whatever the audience is showing now, when it is this
    /// song. A song that left the screen is left alone - someone else is up.
    /// </summary>
    private void FollowLive()
    {
        if (Song is not { } song || !IsShowingLive(song)) return;
        if (_live.Current?.Number is not { } number) return;
        if (SlideAt(number) is { } slide) SelectedSlide = slide;
    }

    /// <summary>The slide with this number, or the first one when it is out of range; null for a song with no words.</summary>
    private SongSlide? SlideAt(int number) =>
        number is >= 1 && number <= Slides.Count ? Slides[number - 1]
            : Slides.Count > 0 ? Slides[0]
            : null;

    public void Clear()
    {
        CancelPending();
        Song = null;
        ErrorMessage = null;
        IsLoading = false;
    }

    public async Task ShowAsync(long songId)
    {
        CancelPending();
        var source = new CancellationTokenSource();
        _pending = source;
        IsLoading = true;
        ErrorMessage = null;

        try
        {
            var song = await _repository.FindAsync(songId, source.Token);

            if (!source.IsCancellationRequested)
            {
                Song = song;
                ErrorMessage = song is null ? Text.Get("Songs_Gone") : null;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            SongsLog.SongLoadFailed(_logger, songId, ex);
            ErrorMessage = Text.Get("Songs_ReadFailed");
        }
        finally
        {
            if (ReferenceEquals(_pending, source))
            {
                _pending = null;
                IsLoading = false;
            }

            source.Dispose();
        }
    }

    private void CancelPending()
    {
        var pending = _pending;
        _pending = null;
        if (pending is { IsCancellationRequested: false }) pending.Cancel();
    }
}
