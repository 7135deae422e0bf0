using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Screens;
using Miletec.Features.Shared.Localization;

namespace Miletec.Features.Shared.Output;

/// <summary>
/// A showing/stopped toggle over a note the band can read.
///
/// <para>Show only puts the note up when its widget is placed on an output;
/// otherwise a warning names the widget. Stop takes the note down.</para>
/// </summary>
public sealed partial class StageNotesViewModel : ObservableObject
{
    /// <summary>
    /// The placement check in Show is made against this widget kind.
    /// </summary>
    private const WidgetKind DrawnBy = WidgetKind.AlertMessage;

    private readonly IStageNotes _notes;
    private readonly IOutputController _output;

    [ObservableProperty]
    private string? _warning;

    private string _typed = string.Empty;

    public StageNotesViewModel(IStageNotes notes, IOutputController output)
    {
        _notes = notes ?? throw new ArgumentNullException(nameof(notes));
        _output = output ?? throw new ArgumentNullException(nameof(output));

        // Watched, not polled.
        _notes.Changed += (_, _) => Refresh();
    }

    public string Title { get; } = Localization.Text.Get("Stage_Title");

    public int MaxLength { get; } = StageNote.MaxLength;

    /// <summary>What is held here — edited by the operator, or taken back.</summary>
    public string Text
    {
        // When the cleaned typed text no longer matches the note, the note was changed elsewhere,
        // so its text wins. Otherwise the raw typed text is returned, keeping input that cleaning
        // would alter mid-edit.
        get
        {
            // The text still being typed is part of it — a refresh
            // mid-word must not throw what was typed away.
            if (!string.Equals(
                    Miletec.Core.Live.StageNote.Clean(_typed), _notes.State.Text, StringComparison.Ordinal))
                return _notes.State.Text;

            return _typed;
        }
        set
        {
            // Null is kept as empty, so the getter always compares a string.
            _typed = value ?? string.Empty;

            // Nothing to write when the cleaned text is already the note.
            if (string.Equals(_notes.State.Text, Miletec.Core.Live.StageNote.Clean(value), StringComparison.Ordinal))
                return;

            _notes.Write(value);
            Warning = null;
            OnPropertyChanged(nameof(Text));
            Refresh();
        }
    }

    public bool IsShowing => _notes.State.IsShowing;

    /// <summary>
    /// Showing is checked first, so a note that is up always reads as showing.
    /// </summary>
    public string StatusLabel =>
        _notes.State is { IsShowing: true } ? Localization.Text.Get("Stage_Showing")
        : _notes.State is { IsEmpty: true } ? Localization.Text.Get("Stage_Empty")
        : Localization.Text.Get("Stage_NotShowing");

    /// <summary>
    /// Show is offered only for a note with text that is not already up.
    /// </summary>
    public bool CanShow => !_notes.State.IsEmpty && !_notes.State.IsShowing;
    public bool CanStop => _notes.State.IsShowing;

    [RelayCommand]
    private void Show()
    {
        // The note is only shown when its widget is placed on an output.
        if (!_output.IsPlaced(DrawnBy))
        {
            Warning = Localization.Text.Format("Stage_NotPlaced", WidgetNames.Name(DrawnBy));
            return;
        }

        // A warning left from an earlier failed Show is cleared once the widget is placed.
        Warning = null;
        _notes.Show();
    }

    [RelayCommand]
    private void Stop() => _notes.Stop();

    private void Refresh()
    {
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(IsShowing));
        OnPropertyChanged(nameof(StatusLabel));
        OnPropertyChanged(nameof(CanShow));
        OnPropertyChanged(nameof(CanStop));
        ShowCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
    }
}
