using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Primitives;
using Miletec.Core.Screens;
using Miletec.Features.Screens.Canvas;
using Miletec.Features.Screens.Widgets;
using Miletec.Features.Screens.Displays;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using Miletec.Core.Output;

namespace Miletec.Features.Screens;

/// <summary>
/// Drives the Screens view: the lineup that can go out on a display, and the picture
/// of whichever one is selected. Deliberately has no window or toolkit reference and
/// does no drawing of its own - the renderer belongs to the host - so the whole thing
/// runs headless.
/// </summary>
public sealed partial class ScreensViewModel : ObservableObject
{
    private readonly IScreenRepository _repository;
    private readonly IDisplayCatalog _displays;
    private readonly IScreenDesignSignal _design;
    private readonly IOutputController _outputs;
    private readonly IDialogService _dialogs;
    private readonly ILogger<ScreensViewModel> _logger;
    private readonly SynchronizationContext? _uiContext;
    private bool _syncingDisplays;
    private bool _syncingMargin;

    public ScreensViewModel(
        ScreenCanvasViewModel canvas,
        WidgetsViewModel widgets,
        IScreenRepository repository,
        IDisplayCatalog displays,
        IScreenDesignSignal design,
        IOutputController outputs,
        IDialogService dialogs,
        ILogger<ScreensViewModel> logger)
    {
        Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        Widgets = widgets ?? throw new ArgumentNullException(nameof(widgets));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _displays = displays ?? throw new ArgumentNullException(nameof(displays));
        _design = design ?? throw new ArgumentNullException(nameof(design));
        _outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        Widgets.ToggleRequested += OnWidgetToggleRequested;
        Widgets.GroupChanged += (_, group) => Canvas.ShowGroup(group);
        // Shows the current tab's group once, since GroupChanged only reports later changes.
        Canvas.ShowGroup(Widgets.SelectedTab.Group);

        // The catalogue raises off this view's own sweep; capturing here lets those
        // raises come back on the dispatcher instead of on the worker thread.
        _uiContext = SynchronizationContext.Current;
        _displays.Changed += OnDisplaysChanged;

        // Both derive from the controller, not from this view, so they are raised on its changes.
        _outputs.Changed += (_, _) =>
        {
            OnPropertyChanged(nameof(OutputSummary));
            OnPropertyChanged(nameof(OutputActionLabel));
        };
    }

    /// <summary>"3 displays and 1 network source live." The main window shows it too,
    /// so it is computed from the controller rather than carried by this view.</summary>
    public string OutputSummary => DisplaySummary + ". " + NetworkSummary;

    private string DisplaySummary
    {
        get
        {
            // With outputs disabled the live count is not shown at all.
            if (!_outputs.IsEnabled)
            {
                return Text.Get("Screens_OutputsOff");
            }

            var live = _outputs.LiveCount;
            // 0 and 1 have their own wording. From 2 up the count is formatted in, for example 3
            // gives Screens_DisplaysLive with 3.
            return live switch
            {
                0 => Text.Get("Screens_NoDisplayLive"),
                1 => Text.Get("Screens_OneDisplayLive"),
                _ => Text.Format("Screens_DisplaysLive", live),
            };
        }
    }

    private string NetworkSummary
    {
        get
        {
            // Without streaming support the stream count is not shown.
            if (!_outputs.CanStream)
            {
                return Text.Get("Screens_NoNdi");
            }

            var streams = _outputs.StreamCount;
            return streams switch
            {
                0 => Text.Get("Screens_NoNdiSource"),
                1 => Text.Get("Screens_OneNdiSource"),
                _ => Text.Format("Screens_NdiSources", streams),
            };
        }
    }

    public string OutputActionLabel => _outputs.IsEnabled
        ? Text.Get("Screens_StopOutputs")
        : Text.Get("Screens_StartOutputs");

    [RelayCommand]
    private void ToggleOutputs()
    {
        // Stopping leaves a status line behind. Starting clears it, since the summary then speaks
        // for itself.
        if (_outputs.IsEnabled)
        {
            _outputs.Disable();
            StatusMessage = Text.Get("Screens_OutputsOffStatus");
            return;
        }

        _outputs.Enable();
        StatusMessage = null;
    }

    public string Title { get; } = Text.Get("Nav_Screens");

    public string EmptyMessage { get; } = Text.Get("Screens_NoneYet");

    public ObservableCollection<Screen> Items { get; } = [];

    /// <summary>The rectangle the selected screen is drawn inside, and the lens its
    /// tools work through. Its canvas size is the aspect every new one gets.</summary>
    public ScreenCanvasViewModel Canvas { get; }

    /// <summary>The widget bar: which widget is open and where its tab strip sits.</summary>
    public WidgetsViewModel Widgets { get; }

    /// <summary>Where the selected screen should go out, around the displays plugged
    /// in right now. Rebuilt whenever a display appears or leaves, or the selection
    /// moves, so it never names a screen that is gone.</summary>
    public ObservableCollection<DisplayOptionViewModel> DisplayOptions { get; } = [];

    /// <summary>The row the display choices sit under.</summary>
    public string DisplayLabel { get; } = Text.Get("Screens_OutputDisplay");

    /// <summary>How much of each screen every display cuts off, on each side, for the
    /// selected screen.</summary>
    public IReadOnlyList<SafeMarginOption> SafeMarginOptions { get; } = SafeMarginOption.All();

    /// <summary>The row those choices sit under.</summary>
    public string SafeMarginLabel { get; } = Text.Get("Screens_Margin");

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteScreenCommand))]
    public partial Screen? SelectedScreen { get; set; }

    [ObservableProperty]
    public partial DisplayOptionViewModel? SelectedDisplay { get; set; }

    [ObservableProperty]
    public partial SafeMarginOption? SelectedSafeMargin { get; set; }

    [ObservableProperty]
    public partial string? StatusMessage { get; set; }

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    /// <summary>True once there is nothing worth showing: no screens at all. The
    /// multiview alone does not count; it is there from the first run and showing it
    /// by itself would hide the screens area. Raised after each refresh.</summary>
    public bool IsEmpty => !Items.Any(screen => !screen.IsMultiview);

    /// <summary>"4 of 5.": how many screens there are, measured against how many the
    /// application will keep.</summary>
    public string CountLabel => Text.Format("Common_CountOf", Items.Count(screen => !screen.IsMultiview), ScreenValidation.MaxScreens);

    /// <summary>Runs once when the host's dialog opens, rather than awaiting from it -
    /// an awaited command reports back to the control that fired it and has that control
    /// try to scroll into view, which a window is not.</summary>
    [RelayCommand]
    private Task OpenAsync(CancellationToken cancellationToken)
    {
        // Only the first open has anything to do: the list is not behind a refresh
        // button, so coming back to the view would otherwise re-query for nothing.
        // Command execution is serialised, so this check has nothing to race.
        return Items.Count == 0 ? RefreshAsync(cancellationToken) : Task.CompletedTask;
    }

    [RelayCommand]
    private async Task AddScreenAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Asking for the name comes inside the try: a dialog declined the usual way
            // is a normal answer, not a failure, and must not fall through to creating.
            var name = _dialogs.RequestText(
                title: Text.Get("Screens_Add"),
                label: Text.Get("Screens_NameLabel"),
                saveLabel: Text.Get("Screens_Add"),
                initialValue: null,
                maxLength: ScreenValidation.MaxNameLength);
            // Null means the dialog was declined. The method returns before IsBusy is set.
            if (name is null)
            {
                return;
            }

            IsBusy = true;

            // Resumes on the captured context because bound properties are set after each await.
            var created = await _repository.CreateAsync(name, cancellationToken).ConfigureAwait(true);

            // A new screen takes the next spare slot automatically, so this only fails
            // on the cap or an unreadable store. Echoed to the footer rather than
            // dressed up: the rule is one short sentence either way.
            if (created.IsFailure)
            {
                ScreensLog.ScreenRefused(_logger, created.Error.Code);
                StatusMessage = ErrorText.For(created.Error);
                return;
            }

            ScreensLog.ScreenAdded(_logger, created.Value);
            // Raised only after a successful write, never on a refusal.
            _design.NotifyChanged();

            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            // Refresh only restores the previous selection, so the new screen is selected here by
            // the id the repository returned.
            SelectedScreen = Items.FirstOrDefault(screen => screen.Id == created.Value);
            StatusMessage = null;
        }
        catch (OperationCanceledException)
        {
            // Shutting down; the window is gone.
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Screens_AddFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedScreen))]
    private async Task DeleteScreenAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Nothing to delete is quiet, not an error.
            if (SelectedScreen is not { } screen)
            {
                return;
            }

            // On the wall right now, so say so rather than ask or quietly refuse.
            if (_outputs.Screens.Any(state => state.Id == screen.Id && state.IsSending))
            {
                _dialogs.Alert(
                    Text.Get("Screens_InUseTitle"),
                    Text.Format("Screens_InUseMessage", screen.Name));
                StatusMessage = Text.Format("Screens_InUseStatus", screen.Name);
                return;
            }

            // Worth asking: the screen is a whole piece of work.
            if (!_dialogs.Confirm(
                    Text.Get("Screens_Delete"),
                    Text.Format("Screens_DeleteMessage", screen.Name),
                    Text.Get("Screens_Delete")))
            {
                return;
            }

            IsBusy = true;

            var deleted = await _repository.DeleteAsync(screen.Id, cancellationToken).ConfigureAwait(true);
            if (deleted.IsFailure)
            {
                // Name the reason rather than failing quietly.
                StatusMessage = ErrorText.For(deleted.Error);
                return;
            }

            ScreensLog.ScreenDeleted(_logger, screen.Id);
            _design.NotifyChanged();

            // Cleared before refreshing so the refresh does not look for the deleted screen. This
            // also resets the display row, the margin and the canvas.
            SelectedScreen = null;
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            // The local screen still holds the name after the selection is cleared.
            StatusMessage = Text.Format("Common_DeletedQuoted", screen.Name);
        }
        catch (OperationCanceledException)
        {
            // Shutting down; the window is gone.
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Screens_DeleteFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    // The multiview is the permanent first screen, so it is never offered for deletion.
    private bool HasSelectedScreen() => SelectedScreen is { IsMultiview: false };

    private async Task RefreshAsync(CancellationToken cancellationToken)
    {
        try
        {
            var screens = await _repository.ListAsync(cancellationToken).ConfigureAwait(true);
            // By identity rather than by position: a refresh replaces every entry, so
            // the selection has to be found again as well as put back.
            var selectedId = SelectedScreen?.Id;
            // A refresh replaces every entry, so the Screen instances held elsewhere are no longer
            // the ones in Items.
            Items.Clear();
            foreach (var screen in screens)
            {
                Items.Add(screen);
            }
            // Becomes null when the previously selected screen is no longer listed.
            SelectedScreen = selectedId is { } id
                ? Items.FirstOrDefault(screen => screen.Id == id)
                : null;
            // Both are computed from Items and nothing notifies them when the collection changes,
            // so they are raised by hand after every refresh.
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(CountLabel));
            RebuildDisplayOptions();
            ScreensLog.ScreensLoaded(_logger, Items.Count);
        }
        catch (OperationCanceledException)
        {
            // Shutting down; the window is gone.
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Common_ScreensReadFailed");
        }
    }

    // ---- outputs --------------------------------------------------------------------

    /// <summary>The display catalogue raising off its sweep thread, which a window may
    /// not be touched from: come back on the one this was built on, or rebuild where we
    /// are when there was none.</summary>
    private void OnDisplaysChanged(object? sender, EventArgs e)
    {
        if (_uiContext is null)
        {
            RebuildDisplayOptions();
            return;
        }

        // Post queues the rebuild and returns at once. The rebuild runs later on the captured
        // context.
        _uiContext.Post(_ => RebuildDisplayOptions(), null);
    }

    /// <summary>Lays out the choices under the screen list again, and puts the selected
    /// screen on the one it is on. The same control shows the catalogue's change, so it
    /// has to repaint rather than assume nothing moved.</summary>
    private void RebuildDisplayOptions()
    {
        // Rebuilding sets SelectedDisplay, and OnSelectedDisplayChanged would take that as a user
        // choice and write it to the repository. The flag blocks that, and finally clears it even
        // if List throws.
        _syncingDisplays = true;
        try
        {
            var displays = _displays.List();

            DisplayOptions.Clear();
            DisplayOptions.Add(DisplayOptionViewModel.None);

            // How many screens each plugged-in display has, so two of the same model
            // get 1 and 2 instead of two rows nobody can choose between.
            var sameName = displays
                .GroupBy(display => display.Name, StringComparer.CurrentCultureIgnoreCase)
                .Where(group => group.Count() > 1)
                .ToDictionary(group => group.Key, _ => 0, StringComparer.CurrentCultureIgnoreCase);

            foreach (var display in displays)
            {
                int? number = null;
                if (sameName.TryGetValue(display.Name, out var counted))
                {
                    // Counts up per name in list order, so the numbers follow the order List
                    // returns.
                    number = counted + 1;
                    sameName[display.Name] = number.Value;
                }

                // Another screen that already uses this display. The selected screen is left out,
                // so its own display reads as free rather than taken by itself.
                var holder = Items.FirstOrDefault(screen =>
                    string.Equals(screen.DisplayId, display.Id, StringComparison.Ordinal)
                    && screen.Id != SelectedScreen?.Id);

                DisplayOptions.Add(holder is null
                    ? DisplayOptionViewModel.Free(display, number)
                    : DisplayOptionViewModel.Taken(display, holder.Name, number));
            }

            // A display left out of the choosing every time the machine moves would take
            // its assignment with it: the screen reads as unassigned while the output on
            // the wall is still sending to it, so the next delete or switch away empties
            // a display nothing said was empty. The row goes the moment the display comes
            // back, which is what getting it back means.
            var assigned = SelectedScreen?.DisplayId;
            // Only a stored id that no current display carries gets a Missing row.
            if (assigned is not null
                && !displays.Any(display => string.Equals(display.Id, assigned, StringComparison.Ordinal)))
            {
                DisplayOptions.Add(DisplayOptionViewModel.Missing(assigned));
            }

            // Falls back to None when no row carries the selected screen's display id.
            SelectedDisplay = DisplayOptions
                .FirstOrDefault(option => string.Equals(option.DisplayId, SelectedScreen?.DisplayId, StringComparison.Ordinal))
                ?? DisplayOptionViewModel.None;
        }
        finally
        {
            _syncingDisplays = false;
        }
    }

    /// <summary>Sends the selected screen out on what was chosen, or takes it off any.
    /// Off the wall mid-showing is said plainly: a screen running is never quietly
    /// removed, and someone sends it out again when theirs is ready.</summary>
    private async Task AssignDisplayAsync(DisplayOptionViewModel? option)
    {
        try
        {
            if (SelectedScreen is not { } screen || option is null)
            {
                return;
            }

            // Picking the display the screen already has does nothing. Two null ids compare equal,
            // so this also covers an unassigned screen picking an option with no id.
            if (string.Equals(option.DisplayId, screen.DisplayId, StringComparison.Ordinal))
            {
                return;
            }

            // The repository settles what may go out where, and the row may read as
            // changed before that answer arrives.
            var assigned = await _repository.AssignDisplayAsync(screen.Id, option.DisplayId, CancellationToken.None)
                .ConfigureAwait(true);
            if (assigned.IsFailure)
            {
                ScreensLog.ScreenRefused(_logger, assigned.Error.Code);
                StatusMessage = ErrorText.For(assigned.Error);
                // The row already moved with the click. Rebuilding puts it back on the display the
                // screen still holds.
                RebuildDisplayOptions();
                return;
            }

            ScreensLog.DisplayAssigned(_logger, screen.Id, option.DisplayId is not null);

            await RefreshAsync(CancellationToken.None).ConfigureAwait(true);
            _design.NotifyChanged();
            StatusMessage = option.DisplayId is null
                ? Text.Format("Screens_NotAssigned", screen.Name)
                : Text.Format("Screens_GoesOutOn", screen.Name, option.Label);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Screens_AssignFailed");
        }
    }

    partial void OnSelectedDisplayChanged(DisplayOptionViewModel? value)
    {
        // Only a pick made in the view reaches the repository. Values set while rebuilding are
        // skipped.
        if (!_syncingDisplays)
        {
            // Fire and forget is safe to leave here because AssignDisplayAsync catches every
            // exception itself and reports it in StatusMessage.
            _ = AssignDisplayAsync(value);
        }
    }

    // ---- safe margin ---------------------------------------------------------------

    /// <summary>Puts the selected screen's margin on its row. Called when the selection
    /// moves, or the stored value comes back, and says nothing about it going back:
    /// setting it is <see cref="SetSafeMarginAsync(SafeMarginOption)"/>'s job.</summary>
    private void ShowSafeMargin(Screen? screen)
    {
        // Nearest snaps the stored percent onto one of the fixed options.
        _syncingMargin = true;
        try
        {
            SelectedSafeMargin = screen is null
                ? null
                : SafeMarginOption.Nearest(SafeMarginOptions, screen.SafeMargin);
        }
        finally
        {
            _syncingMargin = false;
        }
    }

    /// <summary>Sends the chosen margin to the store. Where it is drawn is a property of
    /// the screen rather than of a window, so every window and the wall follow at once.</summary>
    private async Task SetSafeMarginAsync(SafeMarginOption? option)
    {
        try
        {
            // The multiview never takes a margin, whatever the row shows.
            if (SelectedScreen is not { } screen || screen.IsMultiview || option is null)
            {
                return;
            }

            // Choosing the value already stored skips the write. Picking the nearest option when
            // the stored value lies between options writes that option's exact percent.
            if (option.Percent.Equals(screen.SafeMargin))
            {
                return;
            }

            var set = await _repository.SetSafeMarginAsync(screen.Id, option.Percent, CancellationToken.None)
                .ConfigureAwait(true);
            if (set.IsFailure)
            {
                // The row moved with the click; put it back on what the store holds.
                ScreensLog.ScreenRefused(_logger, set.Error.Code);
                StatusMessage = ErrorText.For(set.Error);
                // Returns the row to the stored value without writing it again.
                ShowSafeMargin(SelectedScreen);
                return;
            }

            ScreensLog.SafeMarginSet(_logger, screen.Id, option.Percent);

            await RefreshAsync(CancellationToken.None).ConfigureAwait(true);
            _design.NotifyChanged();
            // A percent of 0 or less reads as the margin being off.
            StatusMessage = option.Percent > 0
                ? Text.Format("Screens_MarginSet", screen.Name, option.Amount)
                : Text.Format("Screens_MarginOff", screen.Name);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Screens_MarginFailed");
            ShowSafeMargin(SelectedScreen);
        }
    }

    partial void OnSelectedSafeMarginChanged(SafeMarginOption? value)
    {
        // Same guard as the display row. ShowSafeMargin sets the value without writing it back.
        if (!_syncingMargin)
        {
            _ = SetSafeMarginAsync(value);
        }
    }

    /// <summary>
    /// The display row and margin are set synchronously. The canvas loads afterwards and is not
    /// awaited; ShowOnCanvasAsync reports its own failures.
    /// </summary>
    partial void OnSelectedScreenChanged(Screen? value)
    {
        RebuildDisplayOptions();
        ShowSafeMargin(value);
        _ = ShowOnCanvasAsync(value);
    }

    /// <summary>Shows the selected screen on the canvas, then brings the widget bar in
    /// line with what the canvas holds.</summary>
    private async Task ShowOnCanvasAsync(Screen? screen)
    {
        try
        {
            await Canvas.ShowAsync(screen, CancellationToken.None).ConfigureAwait(true);
            // The multiview, or no selection, passes false. The widget bar follows what the canvas
            // actually holds after loading, not what was asked for.
            Widgets.Update(Canvas.ActiveKinds, screen is { IsMultiview: false });
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            StatusMessage = Text.Get("Screens_CanvasReadFailed");
        }
    }

    private void OnWidgetToggleRequested(object? sender, WidgetKind kind) => _ = ToggleWidgetAsync(kind);

    /// <summary>Opens a widget in the program's slot, or takes it back out once it is the
    /// one open. One command rather than a pair: the button is a door in and out of the
    /// same place, and having to know which state a click belongs to fits badly over a
    /// mouse.</summary>
    private async Task ToggleWidgetAsync(WidgetKind kind)
    {
        try
        {
            await Canvas.ToggleAsync(kind, CancellationToken.None).ConfigureAwait(true);
            Widgets.Update(Canvas.ActiveKinds, SelectedScreen is { IsMultiview: false });
            // Copied every time, so a null error clears a previous message.
            Widgets.StatusMessage = Canvas.ErrorMessage;
        }
        catch (Exception exception)
        {
            ScreensLog.ScreensFailed(_logger, exception);
            Widgets.StatusMessage = Text.Get("Screens_WidgetChangeFailed");
        }
    }
}
