/*
 * Tracks which workspace section fills the content area and which overlay, if any, is shown over
 * it, and sets each navigation item's active flag to match. It builds one navigation item per
 * injected section and overlay, with a command that opens that section or toggles that overlay.
 * Each section or overlay view model is created on first use and cached by key, so switching back
 * reuses it. The slide and line commands forward to the live scripture or live output, and
 * ConfirmClose asks through the dialog service before the window closes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Miletec.Core.Live;
using Miletec.Core.Output;
using Miletec.Core.Workspace;
using Miletec.Features.Shared.Accounts;
using Miletec.Features.Shared.Dialogs;
using Miletec.Features.Shared.Localization;
using Miletec.Features.Shared.Output;
using Miletec.Features.Shared.Playback;

namespace Miletec.Features.Shell;

/// <summary>
/// The Shell itself: which section or overlay is shown, and the window title.
/// It composes whatever sections it was built with.
/// </summary>
public sealed partial class ShellViewModel : ObservableObject
{
    private readonly ILogger<ShellViewModel> _logger;
    private readonly IOutputController _outputs;
    private readonly ILiveOutput _live;
    private readonly ILiveScripture _scripture;
    private readonly IDialogService _dialogs;
    private readonly IReadOnlyList<WorkspaceSection> _sections;
    private readonly IReadOnlyList<WorkspaceOverlay> _overlays;

    public ShellViewModel(
        IEnumerable<WorkspaceSection> sections,
        IEnumerable<WorkspaceOverlay> overlays,
        SystemStatusViewModel systemStatus,
        OutputPillsViewModel outputPills,
        IOutputController outputs,
        ILiveOutput live,
        ILiveScripture scripture,
        CountdownViewModel countdown,
        AccountNoticeViewModel accountNotice,
        PlayerBarViewModel playerBar,
        IDialogService dialogs,
        ILogger<ShellViewModel> logger)
    {
        ArgumentNullException.ThrowIfNull(sections);
        ArgumentNullException.ThrowIfNull(overlays);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        _live = live ?? throw new ArgumentNullException(nameof(live));
        _scripture = scripture ?? throw new ArgumentNullException(nameof(scripture));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        SystemStatus = systemStatus ?? throw new ArgumentNullException(nameof(systemStatus));
        OutputPills = outputPills ?? throw new ArgumentNullException(nameof(outputPills));
        Countdown = countdown ?? throw new ArgumentNullException(nameof(countdown));
        AccountNotice = accountNotice ?? throw new ArgumentNullException(nameof(accountNotice));
        PlayerBar = playerBar ?? throw new ArgumentNullException(nameof(playerBar));

        // Lookups by key take the first match in these ordered lists, so with duplicate keys the
        // earlier entry wins, though each still gets its own navigation item.
        _sections = WorkspaceSections.InDisplayOrder(sections);
        _overlays = WorkspaceSections.InDisplayOrder(overlays);

        NavigationItems = new ObservableCollection<NavigationItemViewModel>(
            _sections.Select(section =>
                new NavigationItemViewModel(
                    section.Key,
                    section.Title,
                    new RelayCommand(() => OpenSection(section.Key)),
                    section.Glyph)));
        OverlayItems = new ObservableCollection<NavigationItemViewModel>(
            _overlays.Select(
                overlay => new NavigationItemViewModel(
                    overlay.Key,
                    overlay.Title,
                    new RelayCommand(() => ToggleOverlay(overlay.Key)),
                    overlay.Glyph)));
        // Counts sections only; overlay items are not included in the logged number.
        ShellLog.NavigationComposed(_logger, NavigationItems.Count);

        // Must run after NavigationItems is built, because OpenSection walks that collection to
        // set IsActive. With no default section, ActiveContent stays null until a section is
        // opened.
        if (WorkspaceSections.Default(_sections) is { } defaultSection)
        {
            OpenSection(defaultSection.Key);
        }
    }

    /// <summary>The navigation rail, in display order.</summary>
    public ObservableCollection<NavigationItemViewModel> NavigationItems { get; }
    public ObservableCollection<NavigationItemViewModel> OverlayItems { get; }

    public SystemStatusViewModel SystemStatus { get; }
    public OutputPillsViewModel OutputPills { get; }
    public AccountNoticeViewModel AccountNotice { get; }
    public PlayerBarViewModel PlayerBar { get; }
    public CountdownViewModel Countdown { get; }

    [ObservableProperty]
    private object? _activeContent;

    [ObservableProperty]
    private string? _activeSectionKey;

    /// <summary>
    /// Setting ActiveOverlay also raises a change for IsOverlayOpen, which is computed from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOverlayOpen))]
    private object? _activeOverlay;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveOverlayGlyph))]
    private string? _activeOverlayGlyph;

    /// <summary>True while an overlay occupies the content area.</summary>
    public bool IsOverlayOpen => ActiveOverlay is not null;

    /// <summary>True when the active overlay has a glyph.</summary>
    public bool HasActiveOverlayGlyph => !string.IsNullOrEmpty(ActiveOverlayGlyph);

    [ObservableProperty]
    private string? _activeOverlayTitle;

    /// <summary>
    /// Entries are only ever added in this class, so a view model, once created, lives as long as
    /// the Shell.
    /// </summary>
    private readonly Dictionary<string, object> _openSections = new(StringComparer.Ordinal);
    private readonly Dictionary<string, object> _openOverlays = new(StringComparer.Ordinal);

    /// <summary>Shows the overlay (or closes it), replacing the current one.</summary>
    public void ToggleOverlay(string key)
    {
        // The warning text names a section, but here the key belongs to an overlay.
        var overlay = _overlays.FirstOrDefault(candidate => string.Equals(candidate.Key, key, StringComparison.Ordinal));
        if (overlay is null)
        {
            ShellLog.UnknownSectionRequested(_logger, key);
            return;
        }

        // Toggling the same overlay twice closes it, without recreating anything.
        if (ActiveOverlay is not null
            && _openOverlays.TryGetValue(overlay.Key, out var open)
            && ReferenceEquals(open, ActiveOverlay))
        {
            CloseOverlay();
            return;
        }

        if (!_openOverlays.TryGetValue(overlay.Key, out var instance))
        {
            instance = overlay.CreateViewModel();
            _openOverlays[overlay.Key] = instance;
        }

        ActiveOverlay = instance;
        ActiveOverlayTitle = overlay.Title;
        ActiveOverlayGlyph = overlay.Glyph;
        // Marks only the matching overlay item active and clears all the others.
        foreach (var item in OverlayItems)
        {
            item.IsActive = string.Equals(item.Key, overlay.Key, StringComparison.Ordinal);
        }

        ShellLog.OverlayOpened(_logger, overlay.Key);
    }

    [RelayCommand]
    private void CloseOverlay()
    {
        ActiveOverlay = null;
        ActiveOverlayTitle = null;
        ActiveOverlayGlyph = null;
        foreach (var item in OverlayItems)
        {
            item.IsActive = false;
        }
    }

    /// <summary>The window title.</summary>
    [ObservableProperty]
    private string _title = "Miletec";

    /// <summary>
    /// Replaced by the section title in OpenSection, so a default section opened in the constructor
    /// overrides this text at once.
    /// </summary>
    [ObservableProperty]
    private string _statusMessage = Text.Get("Shell_Ready");

    /// <summary>
    /// Opens the section with the given key, creating it on first use and keeping
    /// it afterwards, so its state survives switching away and back.
    /// </summary>
    /// <returns><see langword="false"/> when no section has that key.</returns>
    public bool OpenSection(string key)
    {
        var section = _sections.FirstOrDefault(candidate => string.Equals(candidate.Key, key, StringComparison.Ordinal));
        if (section is null)
        {
            ShellLog.UnknownSectionRequested(_logger, key);
            return false;
        }

        // Re-requesting the open section shows the same instance, no duplicate.
        if (string.Equals(ActiveSectionKey, section.Key, StringComparison.Ordinal))
        {
            return true;
        }

        if (!_openSections.TryGetValue(section.Key, out var instance))
        {
            instance = section.CreateViewModel();
            _openSections[section.Key] = instance;
            ShellLog.SectionCreated(_logger, section.Key);
        }

        ActiveSectionKey = section.Key;
        // Opening a section does not clear ActiveOverlay, so an open overlay stays in front of the
        // new content.
        ActiveContent = instance;
        StatusMessage = section.Title;
        foreach (var item in NavigationItems)
        {
            item.IsActive = string.Equals(item.Key, section.Key, StringComparison.Ordinal);
        }

        ShellLog.SectionOpened(_logger, section.Key);
        return true;
    }

    /// <summary>
    /// Asks before the window closes, naming how many screens are live.
    /// </summary>
    public bool ConfirmClose()
    {
        // With outputs disabled the count is 0 whatever LiveCount reports, and the message
        // reflects that. The dialog's answer is logged and returned unchanged.
        var liveScreenCount = _outputs.IsEnabled ? _outputs.LiveCount : 0;
        var confirmed = _dialogs.Confirm(
            ClosePrompt.Title,
            ClosePrompt.Message(liveScreenCount),
            ClosePrompt.ConfirmLabel);
        ShellLog.CloseAsked(_logger, liveScreenCount, confirmed);
        return confirmed;
    }

    /// <summary>Stops the outputs.</summary>
    [RelayCommand]
    private void StopOutputs() => _outputs.Disable();

    /// <summary>
    /// Advances the live scripture when a passage is shown, otherwise the live output.
    /// </summary>
    [RelayCommand]
    private void NextSlide()
    {
        // A current passage takes precedence; the live output only advances when no scripture is
        // current.
        if (_scripture.Current is not null)
        {
            _scripture.Next();
            return;
        }

        _live.Next();
    }

    [RelayCommand]
    private void PreviousSlide()
    {
        // Same order as NextSlide: scripture first, otherwise the live output.
        if (_scripture.Current is not null)
        {
            _scripture.Previous();
            return;
        }

        _live.Previous();
    }

    /// <summary>
    /// Steps the live output forward by lines.
    /// </summary>
    [RelayCommand]
    private void NextLines() => _live.NextLines();

    /// <summary>
    /// Unlike the slide commands, both line commands always go to the live output, even while a
    /// scripture passage is current.
    /// </summary>
    [RelayCommand]
    private void PreviousLines() => _live.PreviousLines();
}
