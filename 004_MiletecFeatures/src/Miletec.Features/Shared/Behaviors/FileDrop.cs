using System.Windows;
using System.Windows.Input;
using Miletec.Core.Security;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// An attached property that makes a control a drop target. While something the command accepts is dragged over the control, <see cref="IsDragOverProperty"/> is true. When something is dropped, the command receives the paths of the dropped items.
/// </summary>
public static class FileDrop
{
  /// <summary>
  /// The most paths a drop can hand over.
  /// </summary>
  public const int MaxPaths = 1000;

  /// <summary>Gets the command from <paramref name="element"/>, or <see langword="null"/> when none is set.</summary>
  /// <param name="element">Element and <paramref name="element"/> pair.</param>
  /// <returns>
  /// The ICommand value.
  /// </returns>
  public static ICommand GetCommand(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (ICommand)element.GetValue(CommandProperty);
  }

  /// <summary>Sets the command on <paramref name="element"/>.</summary>
  /// <param name="element">Element to act on.</param>
  /// <param name="value">The ICommand value to write.</param>
  public static void SetCommand(DependencyObject element, ICommand? value)
  {
    ArgumentNullException.ThrowIfNull(element);
    element.SetValue(CommandProperty, value);
  }

  /// <summary>The dependency property backing <see cref="GetCommand"/> and <see cref="SetCommand"/>.</summary>
  public static readonly DependencyProperty CommandProperty =
    DependencyProperty.RegisterAttached(
      "Command",
      typeof(ICommand),
      typeof(FileDrop),
      new PropertyMetadata(null, OnCommandChanged));

  /// <summary>Gets whether a droppable item is held over the element, or <see langword="false"/> otherwise.</summary>
  /// <param name="element">Element to act on.</param>
  /// <returns>
  /// The IsDragOver value.
  /// </returns>
  public static bool GetIsDragOver(DependencyObject element)
  {
    ArgumentNullException.ThrowIfNull(element);
    return (bool)element.GetValue(IsDragOverProperty);
  }

  /// <summary>
  /// The key is private, so only this class can set IsDragOver. Bindings and callers outside it can
  /// only read the value.
  /// </summary>
  private static readonly DependencyPropertyKey IsDragOverKey =
    DependencyProperty.RegisterAttachedReadOnly(
      "IsDragOver",
      typeof(bool),
      typeof(FileDrop),
      new PropertyMetadata(false));

  /// <summary>
  /// Whether a droppable item is held over the element.
  /// </summary>
  public static readonly DependencyProperty IsDragOverProperty =
    IsDragOverKey.DependencyProperty;

  /// <summary>Gets the file paths in <paramref name="data"/>, or none when it holds no paths. Blank paths and paths longer than 32767 characters are skipped. At most <see cref="MaxPaths"/> paths are kept.</summary>
  /// <param name="data">The data to use.</param>
  /// <returns>
  /// The dropped paths.
  /// </returns>
  public static IReadOnlyList<string> PathsOf(IDataObject? data)
  {
    // With autoConvert false, only data that already holds the file-drop format counts. Text or
    // other formats that could convert to paths are ignored.
    if (data is null || !data.GetDataPresent(DataFormats.FileDrop, false))
    {
      return [];
    }

    // The format can be present and still not be a string array. That case also yields no paths.
    if (data.GetData(DataFormats.FileDrop, false) is not string[] paths)
    {
      return [];
    }

    List<string> kept = [];
    // Blank and over-long paths are filtered out before the cap is applied. Skipped entries
    // therefore do not use up any of the MaxPaths slots.
    kept.AddRange(paths
      .Where(path => !string.IsNullOrWhiteSpace(path) && path.Length <= ImportSource.MaxPathLength)
      .Take(MaxPaths));
    return kept;
  }

  private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
  {
    if (element is not UIElement target)
    {
      return;
    }

    // Handlers are removed before they are added. Replacing one command with another then leaves
    // exactly one subscription per event, not two.
    target.DragEnter -= OnDragOver;
    target.DragOver -= OnDragOver;
    target.DragLeave -= OnDragLeave;
    target.Drop -= OnDrop;

    // Clearing the command turns the element back into an ordinary non-drop target.
    if (e.NewValue is null)
    {
      target.AllowDrop = false;
      return;
    }

    target.AllowDrop = true;
    target.DragEnter += OnDragOver;
    target.DragOver += OnDragOver;
    target.DragLeave += OnDragLeave;
    target.Drop += OnDrop;
  }

  /// <summary>
  /// Gets the paths held over <paramref name="target"/>. The paths are read once for each data object and reused while the same data object keeps arriving.
  /// </summary>
  /// <param name="target">Target to use.</param>
  /// <param name="data">The data to use.</param>
  /// <returns>
  /// The matching <see cref="IReadOnlyList&lt;T&gt;"/> value.
  /// </returns>
  internal static IReadOnlyList<string> PathsHeldOver(DependencyObject target, IDataObject? data)
  {
    // DragOver fires repeatedly while the pointer moves. The cache is keyed on the data object's
    // identity, so the paths are read once per drag, not once per event.
    if (target.GetValue(HeldProperty) is Held held && ReferenceEquals(held.Data, data))
    {
      return held.Paths;
    }

    IReadOnlyList<string> paths = PathsOf(data);
    // A null data object stores null, which clears any cached entry.
    target.SetValue(HeldProperty, data is null ? null : new Held(data, paths));
    return paths;
  }

  internal static void Forget(DependencyObject target)
  {
    target.ClearValue(HeldProperty);
  }

  private static void OnDragOver(object sender, DragEventArgs e)
  {
    // Dropping is allowed only when a command is set, at least one path survives filtering, and
    // the command accepts that list.
    var allowed = sender is DependencyObject element
      && GetCommand(element) is ICommand command
      && PathsHeldOver(element, e.Data) is { Count: > 0 } paths
      && command.CanExecute(paths);

    e.Effects = allowed ? DragDropEffects.Copy : DragDropEffects.None;
    // The event is marked handled even when dropping is refused. Enclosing drop targets therefore
    // never see a drag this element has already judged.
    e.Handled = true;
    if (sender is DependencyObject target)
    {
      target.SetValue(IsDragOverKey, allowed);
    }
  }

  private static void OnDragLeave(object sender, DragEventArgs e)
  {
    if (sender is DependencyObject target)
    {
      target.SetValue(IsDragOverKey, false);
      // The cache is cleared on leave. A later drag then reads its paths afresh, and the old data
      // object is no longer held.
      Forget(target);
    }
  }

  private static void OnDrop(object sender, DragEventArgs e)
  {
    if (sender is not DependencyObject target)
    {
      return;
    }

    target.SetValue(IsDragOverKey, false);
    e.Handled = true;
    // Drop does not trust the cache. It reads the paths again and asks CanExecute again before
    // running the command.
    Forget(target);
    var paths = PathsOf(e.Data);
    if (paths.Count == 0)
    {
      return;
    }

    var command = GetCommand(target);
    if (command is not null && command.CanExecute(paths))
    {
      command.Execute(paths);
    }
  }

  private static readonly DependencyProperty HeldProperty =
    DependencyProperty.RegisterAttached(
      "Held",
      typeof(Held),
      typeof(FileDrop),
      new PropertyMetadata(null));

  /// <summary>
  /// Ties the paths read from a data object to that same object, so the cache can be checked by
  /// reference.
  /// </summary>
  private sealed record Held(IDataObject Data, IReadOnlyList<string> Paths);
}
