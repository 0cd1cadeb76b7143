/*
 * Keeps a selection rectangle aligned with an element on screen, using the transform from Visual
 * into SelectionView to produce RectLeft, RectTop, RectWidth, RectHeight and RectRotation. While
 * the control is loaded, it recomputes on every layout pass. It skips the work when the matrix
 * matches the last one and no watched input has changed since. Setting a new SelectionView
 * triggers an immediate recompute. Pressing a manipulator handle finds the resizable container of
 * the selected item's visual and starts a drag on the item's CanvasItemContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    public sealed partial class SelectionOverlay : UserControl
    {
        /// <summary>
        /// Holds the matrix used for the last rectangle update; it is compared with each new matrix
        /// to detect movement.
        /// </summary>
        private Matrix oldMatrix;
        /// <summary>
        /// Set by the OldPropChanged callback. It forces the next UpdateMatrix to rebuild the
        /// rectangle even when the matrix is unchanged, as happens when only the size changes.
        /// </summary>
        private bool stale = false;
        private bool matrixVisualDetached = false;

        public SelectionOverlay()
        {
            this.InitializeComponent();
        }

        #region SrcLeft/SrcTop/SrcWidth/SrcHeight/SrcRotation (Dependency Properties)

        /// <summary>
        /// Each Src and Act property only flags the overlay as stale through OldPropChanged. The
        /// rectangle is recomputed on the next layout pass, not when the property changes.
        /// </summary>
        public static readonly DependencyProperty SrcLeftProperty =
            DependencyProperty.Register("SrcLeft", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double SrcLeft
        {
            get => (double)this.GetValue(SrcLeftProperty);
            set => this.SetValue(SrcLeftProperty, value);
        }

        public static readonly DependencyProperty SrcTopProperty =
            DependencyProperty.Register("SrcTop", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double SrcTop
        {
            get => (double)this.GetValue(SrcTopProperty);
            set => this.SetValue(SrcTopProperty, value);
        }

        public static readonly DependencyProperty SrcWidthProperty =
            DependencyProperty.Register("SrcWidth", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double SrcWidth
        {
            get => (double)this.GetValue(SrcWidthProperty);
            set => this.SetValue(SrcWidthProperty, value);
        }

        public static readonly DependencyProperty SrcHeightProperty =
            DependencyProperty.Register("SrcHeight", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double SrcHeight
        {
            get => (double)this.GetValue(SrcHeightProperty);
            set => this.SetValue(SrcHeightProperty, value);
        }

        /// <summary>
        /// ActHeight and ActWidth replace SrcHeight and SrcWidth when those are NaN.
        /// </summary>
        public static readonly DependencyProperty ActHeightProperty =
            DependencyProperty.Register("ActHeight", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double ActHeight
        {
            get => (double)this.GetValue(ActHeightProperty);
            set => this.SetValue(ActHeightProperty, value);
        }

        public static readonly DependencyProperty ActWidthProperty =
            DependencyProperty.Register("ActWidth", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double ActWidth
        {
            get => (double)this.GetValue(ActWidthProperty);
            set => this.SetValue(ActWidthProperty, value);
        }

        public static readonly DependencyProperty SrcRotationProperty =
            DependencyProperty.Register("SrcRotation", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double SrcRotation
        {
            get => (double)this.GetValue(SrcRotationProperty);
            set => this.SetValue(SrcRotationProperty, value);
        }

        #endregion

        #region RectLeft/RectTop/RectWidth/RectHeight/RectRotation (Dependency Properties)

        /// <summary>
        /// UpdateMatrix writes these outputs in SelectionView coordinates. RectRotation is in
        /// degrees from the x axis, as Vector.AngleBetween returns it, in the range -180 to 180.
        /// </summary>
        public static readonly DependencyProperty RectLeftProperty =
            DependencyProperty.Register("RectLeft", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double RectLeft
        {
            get => (double)this.GetValue(RectLeftProperty);
            set => this.SetValue(RectLeftProperty, value);
        }

        public static readonly DependencyProperty RectTopProperty =
            DependencyProperty.Register("RectTop", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d, OldPropChanged));
        public double RectTop
        {
            get => (double)this.GetValue(RectTopProperty);
            set => this.SetValue(RectTopProperty, value);
        }

        public static readonly DependencyProperty RectWidthProperty =
            DependencyProperty.Register("RectWidth", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d));
        public double RectWidth
        {
            get => (double)this.GetValue(RectWidthProperty);
            set => this.SetValue(RectWidthProperty, value);
        }

        public static readonly DependencyProperty RectHeightProperty =
            DependencyProperty.Register("RectHeight", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d));
        public double RectHeight
        {
            get => (double)this.GetValue(RectHeightProperty);
            set => this.SetValue(RectHeightProperty, value);
        }

        public static readonly DependencyProperty RectRotationProperty =
            DependencyProperty.Register("RectRotation", typeof(double), typeof(SelectionOverlay),
            new PropertyMetadata(0.0d));
        public double RectRotation
        {
            get => (double)this.GetValue(RectRotationProperty);
            set => this.SetValue(RectRotationProperty, value);
        }

        #endregion

        #region LayoutView (Dependency Property)

        public static readonly DependencyProperty LayoutViewProperty =
            DependencyProperty.Register("LayoutView", typeof(FrameworkElement), typeof(SelectionOverlay),
            new PropertyMetadata(null));
        public FrameworkElement LayoutView
        {
            get => (FrameworkElement)this.GetValue(LayoutViewProperty);
            set => this.SetValue(LayoutViewProperty, value);
        }

        #endregion

        #region SelectionView (Dependency Property)

        public static readonly DependencyProperty SelectionViewProperty =
            DependencyProperty.Register("SelectionView", typeof(FrameworkElement), typeof(SelectionOverlay),
            new PropertyMetadata(null, SelectionViewChanged));
        public FrameworkElement SelectionView
        {
            get => (FrameworkElement)this.GetValue(SelectionViewProperty);
            set => this.SetValue(SelectionViewProperty, value);
        }

        /// <summary>
        /// Recomputes at once when a UIElement is assigned. Clearing the property does nothing
        /// here, and UpdateMatrix returns early while SelectionView is null.
        /// </summary>
        private static void SelectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is UIElement)
            {
                if (d is SelectionOverlay sel)
                {
                    sel.UpdateMatrix();
                }
            }
        }

        #endregion

        private static void OldPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectionOverlay sel)
            {
                sel.stale = true;
            }
        }

        #region Visual (Dependency Property)

        /// <summary>
        /// The element being outlined; UpdateMatrix only proceeds when it is a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty VisualProperty =
            DependencyProperty.Register("Visual", typeof(Visual), typeof(SelectionOverlay),
            new PropertyMetadata((PropertyChangedCallback)null!));
        public Visual Visual
        {
            get => (Visual)this.GetValue(VisualProperty);
            set => this.SetValue(VisualProperty, value);
        }

        #endregion

        /// <summary>
        /// LayoutUpdated is subscribed only between Loaded and Unloaded, so an unloaded overlay
        /// stops recomputing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated += OnLayoutUpdated;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated -= OnLayoutUpdated;
        }

        /// <summary>
        /// LayoutUpdated fires after any layout pass on the dispatcher, not only passes that touch
        /// this control. UpdateMatrix therefore relies on its matrix comparison to keep these
        /// frequent calls cheap.
        /// </summary>
        public void OnLayoutUpdated(object? sender, EventArgs e)
        {
            if (this.matrixVisualDetached)
            {
                return;
            }
            this.UpdateMatrix();

            this.matrixVisualDetached = false;
        }

        private void UpdateMatrix()
        {
            if (this.SelectionView == null)
            {
                return;
            }
            if (!this.IsLoaded)
            {
                return;
            }
            if (!(this.Visual is FrameworkElement visualElement))
            {
                return;
            }
            // BindingOperations.DisconnectedSource marks a container that an ItemsControl has
            // detached from its item. Its position no longer belongs to the selection, so the
            // update is logged and skipped.
            if (visualElement.DataContext == BindingOperations.DisconnectedSource)
            {
                AppSession.Instance.Log.Warning(
                    "Disconnected source visual found on layout update. Skipping..." +
                    "\n" +
                    "(there's probably an easy way to avoid updates on disconnected DataContext visuals with some common virtualization flag defined (IsIncludedInLayout?)");
                return;
            }

            // Value maps points in Visual's own coordinates into SelectionView's. The cast expects
            // the transform between the two elements to be a Transform.
            Matrix newMatrix = ((Transform)this.Visual.TransformToVisual(this.SelectionView)).Value;

            // For example, a size-only change leaves the matrix equal, but stale is set, so the
            // rectangle is still rebuilt.
            if (!this.stale && newMatrix.Equals(this.oldMatrix))
            {
                return;
            }
            this.stale = false;
            this.oldMatrix = newMatrix;

            // Use ActWidth/ActHeight if Width/Height are NaN
            var width = this.SrcWidth.Equals(double.NaN) ? this.ActWidth : this.SrcWidth;
            // Equals is used because NaN == NaN is false in .NET, while NaN.Equals(NaN) is true; a
            // plain == would never select the Act values.
            var height = this.SrcHeight.Equals(double.NaN) ? this.ActHeight : this.SrcHeight;

            // Mapping the corners through the full matrix captures both rotation and scale. With a
            // 90-degree rotation, width 100 and height 50, the top edge becomes (0, 100) and the
            // right edge (-50, 0), giving RectWidth 100, RectHeight 50 and RectRotation 90.
            var xform = new MatrixTransform(newMatrix);
            var topLeft = xform.Transform(new Point(0, 0));
            // The origin is the mapped top-left corner rather than an axis-aligned bounding box,
            // so it only places the outline correctly together with RectRotation.
            this.RectTop = topLeft.Y;
            this.RectLeft = topLeft.X;

            var topRight = xform.Transform(new Point(width, 0));
            var bottomRight = xform.Transform(new Point(width, height));
            var topEdge = topRight - topLeft;
            var rightEdge = bottomRight - topRight;

            // Edge lengths give the size in SelectionView units; a matrix that scales by 2 turns a
            // width of 100 into a RectWidth of 200.
            this.RectWidth = topEdge.Length;
            this.RectHeight = rightEdge.Length;
            this.RectRotation = Vector.AngleBetween(new Vector(1, 0), topEdge);
        }


        #region UI event handlers



        /// <summary>
        /// The handle is the event source: its Tag carries the Manipulator and its DataContext is
        /// the item being edited; any other press is ignored.
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is FrameworkElement manipulate)
            {
                if (manipulate.Tag is Manipulator manipulator)
                {
                    if (manipulate.DataContext is CanvasItemContext doc)
                    {
                        // The search starts at the parent of the model's visual and returns the
                        // first ancestor tagged as resizable. If there is none, no drag starts.
                        var manipulatingScope = SearchUpTreeFindResizablePart(doc.Layer.Model.Visual);
                        if (manipulatingScope is null) return;
                        // The default bounds are the container's own size at the origin. A
                        // container that implements IBoundsProvider replaces them with the model
                        // rectangle for the item's data.
                        var rect = new Rect(0, 0, manipulatingScope.ActualWidth, manipulatingScope.ActualHeight);
                        if (manipulatingScope is IBoundsProvider v)
                        {
                            rect = v.GetModelRect(doc.Layer.Model.Visual.DataContext);
                        }

                        // The start point is taken relative to the resizable container, the same
                        // space that rect uses.
                        doc.BeginDrag(manipulator, e.GetPosition(manipulatingScope), rect);
                        // Marking the event handled stops the press from bubbling further up the
                        // tree.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the tree recursively, excluding ele itself, and matches only a Tag equal to the
        /// string "kore.Resizable". Returns null once the root is passed.
        /// </summary>
        private FrameworkElement SearchUpTreeFindResizablePart(DependencyObject ele)
        {
            var p = VisualTreeHelper.GetParent(ele);
            if (p is null) return null;

            if (p is FrameworkElement fe && fe.Tag is not null && fe.Tag.Equals("kore.Resizable"))
                return fe;

            return SearchUpTreeFindResizablePart(p);
        }

        #endregion
    }
}
