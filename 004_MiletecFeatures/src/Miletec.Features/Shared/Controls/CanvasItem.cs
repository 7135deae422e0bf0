using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Miletec.Core.Screens;

namespace Miletec.Features.Shared.Controls;

/// <summary>
/// A positioned, selectable, movable and resizable projection item.
/// </summary>
/// <remarks>
/// The item owns no layout of its own: it reports pointer deltas as rectangles and
/// trusts <see cref="WidgetLayout"/> to keep them on the projection. Selection
/// and commit are reported as commands, since only the screen owns either.
/// </remarks>
[TemplatePart(Name = MovePartName, Type = typeof(Thumb))]
[TemplatePart(Name = TopLeftPartName, Type = typeof(Thumb))]
[TemplatePart(Name = TopRightPartName, Type = typeof(Thumb))]
[TemplatePart(Name = BottomLeftPartName, Type = typeof(Thumb))]
[TemplatePart(Name = BottomRightPartName, Type = typeof(Thumb))]
public sealed class CanvasItem : ContentControl
{
    /// <summary>X offset on the projection.</summary>
    public static readonly DependencyProperty ItemXProperty = DependencyProperty.Register(
        nameof(ItemX), typeof(double), typeof(CanvasItem),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Y offset on the projection.</summary>
    public static readonly DependencyProperty ItemYProperty = DependencyProperty.Register(
        nameof(ItemY), typeof(double), typeof(CanvasItem),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Width of the item.</summary>
    public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
        nameof(ItemWidth), typeof(double), typeof(CanvasItem),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Height of the item.</summary>
    public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
        nameof(ItemHeight), typeof(double), typeof(CanvasItem),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Width of the projection, the bound on movement.</summary>
    public static readonly DependencyProperty CanvasWidthProperty = DependencyProperty.Register(
        nameof(CanvasWidth), typeof(double), typeof(CanvasItem), new PropertyMetadata(0d));

    /// <summary>Height of the projection, the bound on movement.</summary>
    public static readonly DependencyProperty CanvasHeightProperty = DependencyProperty.Register(
        nameof(CanvasHeight), typeof(double), typeof(CanvasItem), new PropertyMetadata(0d));

    /// <summary>Whether this item is the current selection.</summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected), typeof(bool), typeof(CanvasItem), new FrameworkPropertyMetadata(
            false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Invoked with this item's context when a drag begins.</summary>
    public static readonly DependencyProperty SelectCommandProperty =
        DependencyProperty.Register(
            nameof(SelectCommand), typeof(ICommand), typeof(CanvasItem), new PropertyMetadata(null));

    /// <summary>Invoked with this item's context when a drag ends.</summary>
    public static readonly DependencyProperty CommitCommandProperty =
        DependencyProperty.Register(
            nameof(CommitCommand), typeof(ICommand), typeof(CanvasItem), new PropertyMetadata(null));

    private const string MovePartName = "PART_Move";
    private const string TopLeftPartName = "PART_TopLeft";
    private const string TopRightPartName = "PART_TopRight";
    private const string BottomLeftPartName = "PART_BottomLeft";
    private const string BottomRightPartName = "PART_BottomRight";

    private Thumb? _move;
    private Thumb? _topLeft;
    private Thumb? _topRight;
    private Thumb? _bottomLeft;
    private Thumb? _bottomRight;

    static CanvasItem() => DefaultStyleKeyProperty.OverrideMetadata(typeof(CanvasItem), new FrameworkPropertyMetadata(typeof(CanvasItem)));

    /// <summary>X offset on the projection.</summary>
    public double ItemX { get => (double)GetValue(ItemXProperty); set => SetValue(ItemXProperty, value); }

    /// <summary>Y offset on the projection.</summary>
    public double ItemY { get => (double)GetValue(ItemYProperty); set => SetValue(ItemYProperty, value); }

    /// <summary>Width of the item.</summary>
    public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

    /// <summary>Height of the item.</summary>
    public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

    /// <summary>Width of the projection, the bound on movement.</summary>
    public double CanvasWidth { get => (double)GetValue(CanvasWidthProperty); set => SetValue(CanvasWidthProperty, value); }

    /// <summary>Height of the projection, the bound on movement.</summary>
    public double CanvasHeight { get => (double)GetValue(CanvasHeightProperty); set => SetValue(CanvasHeightProperty, value); }

    /// <summary>Whether this item is the current selection.</summary>
    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

    /// <summary>Invoked with this item's context when a drag begins.</summary>
    public ICommand? SelectCommand { get => (ICommand?)GetValue(SelectCommandProperty); set => SetValue(SelectCommandProperty, value); }

    /// <summary>Invoked with this item's context when a drag ends.</summary>
    public ICommand? CommitCommand { get => (ICommand?)GetValue(CommitCommandProperty); set => SetValue(CommitCommandProperty, value); }

    /// <inheritdoc />
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Detach();
        _move = GetTemplateChild(MovePartName) as Thumb;
        _topLeft = GetTemplateChild(TopLeftPartName) as Thumb;
        _topRight = GetTemplateChild(TopRightPartName) as Thumb;
        _bottomLeft = GetTemplateChild(BottomLeftPartName) as Thumb;
        _bottomRight = GetTemplateChild(BottomRightPartName) as Thumb;
        Attach(_move, OnMove);
        Attach(_topLeft, (_, e) => OnResize(WidgetCorner.TopLeft, e));
        Attach(_topRight, (_, e) => OnResize(WidgetCorner.TopRight, e));
        Attach(_bottomLeft, (_, e) => OnResize(WidgetCorner.BottomLeft, e));
        Attach(_bottomRight, (_, e) => OnResize(WidgetCorner.BottomRight, e));
    }

    private void Attach(Thumb? thumb, DragDeltaEventHandler handler)
    {
        if (thumb is null) return;
        thumb.DragDelta += handler;
        thumb.DragStarted += OnDragStarted;
        thumb.DragCompleted += OnDragCompleted;
    }

    private void Detach()
    {
        foreach (var thumb in new[] { _move, _topLeft, _topRight, _bottomLeft, _bottomRight })
        {
            if (thumb is null) continue;
            thumb.DragStarted -= OnDragStarted;
            thumb.DragCompleted -= OnDragCompleted;
        }
    }

    private void OnDragStarted(object sender, DragStartedEventArgs e)
    {
        if (SelectCommand?.CanExecute(DataContext) is true) SelectCommand.Execute(DataContext);
    }

    private void OnDragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (CommitCommand?.CanExecute(DataContext) is true) CommitCommand.Execute(DataContext);
    }

    private void OnMove(object sender, DragDeltaEventArgs e) => Apply(WidgetLayout.Move(Current(),
        (int)Math.Round(e.HorizontalChange), (int)Math.Round(e.VerticalChange),
        (int)CanvasWidth, (int)CanvasHeight));

    private void OnResize(WidgetCorner corner, DragDeltaEventArgs e) => Apply(WidgetLayout.Resize(
        Current(), corner,
        (int)Math.Round(e.HorizontalChange), (int)Math.Round(e.VerticalChange),
        (int)CanvasWidth, (int)CanvasHeight));

    private WidgetRect Current() => new(
        (int)Math.Round(ItemX), (int)Math.Round(ItemY),
        (int)Math.Round(ItemWidth), (int)Math.Round(ItemHeight));

    private void Apply(WidgetRect rect)
    {
        ItemX = rect.X;
        ItemY = rect.Y;
        ItemWidth = rect.Width;
        ItemHeight = rect.Height;
    }
}
