/*
 * Hosts a layout design surface in WPF, sending left-button mouse input on the layer list to the
 * layout's current tool. While a select tool is active, it also continues or ends a handle drag on
 * the selected layer's manipulator, passing the layer's bounds along. Those bounds come from the
 * nearest tagged ancestor of the layer's visual: its full size, or a grid cell when that ancestor
 * implements IBoundsProvider. UniformGridCanvas is one such provider; it works out cells row by
 * row during measure and reads them back in arrange and for the view's drags. Ctrl+wheel zooms
 * around the cursor, and a delete command removes the selected layer and selects a neighbour.
 */
namespace App.Views
{
    using Cocktail;
    using Cocktail.View;
    using Velmetix.Core;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed partial class LayoutDesignerView : UserControl
    {
        public LayoutDesignerView()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66528262), typeof(double), typeof(LayoutDesignerView), new PropertyMetadata(0d));
        public static readonly DependencyProperty OriginProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66528314), typeof(Point), typeof(LayoutDesignerView), new PropertyMetadata(new Point(0d, 0d)));
        /// <summary>
        /// The mouse handlers read Layout.CurrentTool directly, so Layout must be set before input
        /// reaches the view.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66522337), typeof(LayoutViewModel), typeof(LayoutDesignerView), new PropertyMetadata((PropertyChangedCallback)null));

        public LayoutViewModel Layout
        {
            get
            {
                return (LayoutViewModel)base.GetValue(LayoutProperty);
            }
            set
            {
                base.SetValue(LayoutProperty, value);
            }
        }

        /// <summary>
        /// Preview (tunnelling) handler: the tool gets the press only when it lands on the
        /// ItemsControl itself or on the ScrollViewer background, not on a layer's own content. The
        /// position is taken relative to layerList, the same space used for move and release.
        /// </summary>
        private void OnCanvasPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && Layout.CurrentTool != null)
            {
                if (e.Source is ItemsControl || e.OriginalSource is ScrollViewer)
                {
                    Layout.CurrentTool.OnMouseDown(e.GetPosition(this.layerList));
                }
            }
        }

        /// <summary>
        /// A handle drag in progress is finished before the tool's own OnMouseUp runs. The release
        /// position is taken relative to the layer root, so it is in the same space as the bounds
        /// rectangle.
        /// </summary>
        private void OnCanvasPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (Layout.CurrentTool is SelectToolDefinition)
                {
                    LayerViewModel viewModel = AppSession.Instance.SelectedItem as LayerViewModel;
                    if (viewModel != null && viewModel.Manipulator != null && viewModel.Manipulator.DraggingHandle != DragHandle.None)
                    {
                        // The bounds start as the root element's full size and are narrowed to the
                        // item's cell when the root supplies per-item bounds.
                        FrameworkElement rootElement2 = this.FindLayerRoot(viewModel.Model.Visual);
                        Rect bounds = new Rect(0, 0, rootElement2.ActualWidth, rootElement2.ActualHeight);
                        if (rootElement2 is IBoundsProvider boundsProvider)
                        {
                            bounds = boundsProvider.GetItemBounds(viewModel.Model.Visual.DataContext);
                        }
                        viewModel.Manipulator.EndDrag(e.GetPosition(rootElement2), bounds);
                    }
                }
                if (Layout.CurrentTool != null)
                {
                    Layout.CurrentTool.OnMouseUp(e.GetPosition(this.layerList));
                }
            }
        }

        /// <summary>
        /// Runs on every move whatever the button state; the manipulator's DraggingHandle being
        /// other than None is what marks a drag as active.
        /// </summary>
        private void OnViewMouseMove(object sender, MouseEventArgs e)
        {
            if (Layout.CurrentTool is SelectToolDefinition)
            {
                LayerViewModel viewModel = AppSession.Instance.SelectedItem as LayerViewModel;
                if (viewModel != null && viewModel.Manipulator != null && viewModel.Manipulator.DraggingHandle != DragHandle.None)
                {
                    FrameworkElement rootElement2 = this.FindLayerRoot(viewModel.Model.Visual);
                    Rect bounds = new Rect(0, 0, rootElement2.ActualWidth, rootElement2.ActualHeight);
                    if (rootElement2 is IBoundsProvider boundsProvider)
                    {
                        bounds = boundsProvider.GetItemBounds(viewModel.Model.Visual.DataContext);
                    }
                    viewModel.Manipulator.Drag(e.GetPosition(rootElement2), bounds);
                }
            }
            if (Layout.CurrentTool != null)
            {
                Layout.CurrentTool.OnMouseMove(e.GetPosition(this.layerList));
            }
        }

        /// <summary>
        /// Marking the request handled stops the enclosing ScrollViewer from scrolling a layer into
        /// view on its own, which would fight the manual scroll set by zooming.
        /// </summary>
        private void OnLayerListRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A handle element carries its DragHandle value in Tag and a PageCanvas as DataContext.
        /// Other elements are ignored. Bounds are found with the same rule as the move and release
        /// handlers.
        /// </summary>
        private void OnHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is FrameworkElement visual)
            {
                object tag = visual.Tag;
                if (tag is DragHandle)
                {
                    DragHandle anchor = (DragHandle)tag;
                    if (visual.DataContext is PageCanvas vm)
                    {
                        FrameworkElement rootElement = this.FindLayerRoot(vm.Layer.Model.Visual);
                        Rect bounds = new Rect(0, 0, rootElement.ActualWidth, rootElement.ActualHeight);
                        if (rootElement is IBoundsProvider boundsProvider)
                        {
                            bounds = boundsProvider.GetItemBounds(vm.Layer.Model.Visual.DataContext);
                        }

                        vm.BeginDrag(anchor, e.GetPosition(rootElement), bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Only acts while either Ctrl key is down; otherwise the wheel scrolls as usual.
        /// </summary>
        private void OnViewPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var transform = this.zoomTransform;
                Point p = e.GetPosition(this.layerList);
                Point lastLocalMousePos = transform.Transform(p);

                // A standard notch (Delta 120) changes zoom by 0.12, and the result is clamped to
                // the range 0.1 to 4; for example, 3.95 + 0.12 = 4.07 becomes 4. The stored
                // property value must be a boxed double for the cast to work.
                var newZoom = e.Delta * 0.001 + (double)Layout.Properties[ResourceStrings.Lookup(66527058)].Value;
                if (newZoom > 4)
                {
                    newZoom = 4;
                }
                else if (newZoom < 0.1)
                {
                    newZoom = 0.1;
                }

                Layout.Properties[ResourceStrings.Lookup(66527058)].Value = newZoom;

                // The same layerList point is transformed before and after the zoom is written.
                // Adding the difference to both scroll offsets keeps the content under the cursor
                // in place.
                var newLocalMousePos = transform.Transform(p);
                var shift = newLocalMousePos - lastLocalMousePos;

                this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset + shift.Y);
                this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset + shift.X);
                // Handled so the ScrollViewer does not also scroll by the wheel delta.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Always handled, so a click on a tool only selects it and never reaches the canvas
        /// handlers.
        /// </summary>
        private void OnToolMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is FrameworkElement fe)
            {
                if (fe.DataContext is ToolBase vm)
                {
                    vm.IsSelected = true;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Stores the loaded element as the layer model's Visual; FindLayerRoot and every drag
        /// handler start their search from this element.
        /// </summary>
        private void OnLayerVisualLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement visual)
            {
                if (visual.DataContext is LayerViewModel vm)
                {
                    vm.Model.Visual = visual;
                }
            }
        }

        private void OnDeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AppSession.Instance.SelectedItem is LayerViewModel;
        }

        /// <summary>
        /// The item that moves into the removed slot gets the selection; if that slot was the last
        /// one, the new last item gets it, and an emptied list selects the parent. With three
        /// layers, deleting index 2 leaves two and selects index 1, and deleting index 0 selects
        /// the former index 1. The item is deselected before removal.
        /// </summary>
        private void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is LayerViewModel vm)
            {
                if (vm.Parent is LayoutViewModel parent)
                {
                    int selected = parent.Layers.IndexOf(vm.Model);
                    parent.Layers[selected].IsSelected = false;
                    parent.Layers.Remove(vm.Model);

                    int count = parent.Layers.Count;
                    selected = selected < count ? selected : count - 1;

                    if (selected >= 0)
                    {
                        parent.Layers[selected].IsSelected = true;
                    }
                    else
                    {
                        parent.IsSelected = true;
                    }
                }
                else if (vm.Parent is LayerViewModel parentGroup)
                {
                    // Same rule as above, applied to a group's ChildLayers, with the group itself
                    // selected when it becomes empty.
                    int selected = parentGroup.ChildLayers.IndexOf(vm.Model);
                    parentGroup.ChildLayers[selected].IsSelected = false;
                    parentGroup.ChildLayers.Remove(vm.Model);

                    int count = parentGroup.ChildLayers.Count;
                    selected = selected < count ? selected : count - 1;

                    if (selected >= 0)
                    {
                        parentGroup.ChildLayers[selected].IsSelected = true;
                    }
                    else
                    {
                        parentGroup.IsSelected = true;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time, starting above element, and returns the
        /// first FrameworkElement whose Tag equals the looked-up string. Reaching the tree root
        /// without a match returns null.
        /// </summary>
        private FrameworkElement FindLayerRoot(DependencyObject element)
        {
            var parent = VisualTreeHelper.GetParent(element);
            if (parent != null)
            {
                if (parent is FrameworkElement framework && framework.Tag != null && framework.Tag.Equals(ResourceStrings.Lookup(66528336)))
                {
                    return framework;
                }
                else
                {
                    return this.FindLayerRoot(parent);
                }
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A canvas that splits its area into equal cells filled row by row, left to right. It places
    /// each child inside its cell using the child's panel alignment plus any Left/Top offset, and
    /// exposes the cells through GetItemBounds.
    /// </summary>
    public sealed class UniformGridCanvas : AlignmentCanvas, IBoundsProvider
    {
        /// <summary>
        /// Maps each child's DataContext to its cell. It is rebuilt on every measure.
        /// Dictionary.Add throws if two children share a DataContext or one has a null DataContext.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<object, Rect> itemBounds = new System.Collections.Generic.Dictionary<object, Rect>();

        public UniformGridCanvas()
        {
        }

        /// <summary>
        /// Defaults to one column; AffectsMeasure makes a change re-run MeasureOverride and so
        /// recompute the cells.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66521500), typeof(int), typeof(UniformGridCanvas), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public int Columns
        {
            get { return (int)base.GetValue(ColumnsProperty); }
            set { base.SetValue(ColumnsProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var availableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            double height = 0;
            double width = 0;

            // Columns is capped at the child count and raised to at least 1, and rows is the
            // ceiling of count / columns. With 5 children and Columns 3, columns is 3 and rows is
            // 2; with no children, both are 1.
            int columns = this.InternalChildren.Count < this.Columns ? this.InternalChildren.Count : this.Columns;
            if (columns < 1) columns = 1;
            int rows = this.InternalChildren.Count / columns;
            if (!(this.InternalChildren.Count % columns == 0))
            {
                rows++;
            }
            if (rows < 1) rows = 1;

            foreach (UIElement element in this.InternalChildren)
            {
                if (element != null)
                {
                    // Children are measured with unlimited space so their DesiredSize reflects
                    // their natural size.
                    element.Measure(availableSize);
                    // With a finite constraint, a cell is an equal share of it: 600x400 with 3
                    // columns and 2 rows gives 200x200 cells. With an infinite constraint, the
                    // largest child sets the cell size, unless the parent stretches on that axis,
                    // in which case it stays 0. With no children, both sizes stay 0.
                    if (constraint.Height.Equals(double.PositiveInfinity))
                    {
                        if (this.ParentVerticalAlignment != VerticalAlignment.Stretch)
                        {
                            height = height < element.DesiredSize.Height ? element.DesiredSize.Height : height;
                        }
                    }
                    else
                    {
                        height = constraint.Height / rows;
                    }

                    if (constraint.Width.Equals(double.PositiveInfinity))
                    {
                        if (this.ParentHorizontalAlignment != HorizontalAlignment.Stretch)
                        {
                            width = width < element.DesiredSize.Width ? element.DesiredSize.Width : width;
                        }
                    }
                    else
                    {
                        width = constraint.Width / columns;
                    }
                }
            }

            // Cells are recorded here so that ArrangeOverride and the view's drag code, which run
            // after measure, can read them.
            UpdateItemBounds(
                width,
                height,
                columns);
            // The desired size covers the full grid: cell size times the column and row counts.
            return new Size(width * columns, height * rows);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement element in this.InternalChildren)
            {
                if (element is FrameworkElement fe)
                {
                    // A child with no recorded cell gets an empty rectangle at 0,0.
                    var clip = this.GetItemBounds(fe.DataContext);

                    double width = fe.DesiredSize.Width;
                    double height = fe.DesiredSize.Height;
                    double x = 0;
                    double y = 0;

                    HorizontalAlignment ha = GetHorizontalPanelAlignment(fe);
                    VerticalAlignment va = GetVerticalPanelAlignment(fe);

                    if (ha == HorizontalAlignment.Stretch)
                    {
                        if (width < arrangeSize.Width)
                        {
                            width = clip.Width;
                        }
                    }

                    if (ha == HorizontalAlignment.Left)
                    {
                        x = clip.X;
                    }
                    else if (ha == HorizontalAlignment.Right)
                    {
                        // For example, in cell (200,0,200,200) a child 50 wide lands at x = 350
                        // when right-aligned and at x = 200 + 100 - 25 = 275 when centered.
                        x = (clip.Width - fe.DesiredSize.Width) + clip.X;
                    }
                    else if (ha == HorizontalAlignment.Center)
                    {
                        x = (clip.Width * 0.5f) - (fe.DesiredSize.Width * 0.5f) + clip.X;
                    }

                    // A horizontally stretched child always ends with the cell's width.
                    if (ha == HorizontalAlignment.Stretch)
                    {
                        width = clip.Width;
                    }

                    if (va == VerticalAlignment.Stretch)
                    {
                        if (height < arrangeSize.Height)
                        {
                            height = clip.Height;
                        }
                    }

                    if (va == VerticalAlignment.Top) y = clip.Y;
                    else if (va == VerticalAlignment.Bottom)
                    {
                        y = (clip.Height - fe.DesiredSize.Height) + clip.Y;
                    }

                    if (va == VerticalAlignment.Center)
                    {
                        y = (clip.Height * 0.5f) - (fe.DesiredSize.Height * 0.5f) + clip.Y;
                    }

                    // Attached Left/Top values are added as offsets on top of the aligned position
                    // inside the cell.
                    x += GetLeft(fe);
                    y += GetTop(fe);

                    fe.Arrange(new Rect(x, y, width, height));
                }
            }
            return arrangeSize;
        }

        /// <summary>
        /// Gives cells in row-major order; with 3 columns and 200x150 cells, the fourth child gets
        /// (0,150,200,150). Clearing first stops removed children from keeping stale entries. Only
        /// FrameworkElements advance the column, matching what ArrangeOverride places.
        /// </summary>
        private void UpdateItemBounds(
            double cellWidth,
            double cellHeight,
            int columns)
        {
            this.itemBounds.Clear();

            int row = 0;
            int col = 0;
            foreach (UIElement element in this.InternalChildren)
            {
                if (element is FrameworkElement fe)
                {
                    this.itemBounds.Add(fe.DataContext, new Rect(cellWidth * col, cellHeight * row, cellWidth, cellHeight));
                    col++;
                    if (col >= columns)
                    {
                        row++;
                        col = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cell recorded by the last measure, or an empty rectangle for an item that is
        /// not a current child's DataContext.
        /// </summary>
        public Rect GetItemBounds(object item)
        {
            if (this.itemBounds.TryGetValue(item, out var rect))
            {
                return rect;
            }
            else
            {
                return new Rect();
            }
        }
    }
}
