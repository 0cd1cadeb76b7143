/*
 * Projects two source points (SrcX1,SrcY1) and (SrcX2,SrcY2) from the coordinate space of Visual
 * into the space of SelectionView, and publishes the results as X1,Y1 and X2,Y2 for the XAML to
 * draw. The matrix is recomputed after layout passes, coalesced into one queued dispatcher call,
 * and the outputs are rewritten only when the matrix changed or a source point was set, which the
 * mDirty flag records. A left click on an element whose Tag is an ItemSelectionDesignerItem finds
 * the enclosing element tagged "VisualParent" and passes the click position and bounds to the view
 * model's ChangeItemSelection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cocktail;
using System.Windows.Threading;
using Velmetix.Core;

namespace App.Views
{
    /// <summary>
    /// ItemSelection.xaml 的交互逻辑
    /// </summary>
    public partial class ItemSelection : UserControl
    {
        #region Dependency Property

        /// <summary>
        /// X1, Y1, X2 and Y2 are outputs: UpdateMatrix writes them, and values set from outside are
        /// replaced at the next recomputation.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0));

        /// <summary>
        /// The four Src properties are inputs in Visual's coordinates; setting any of them only
        /// marks the control dirty, and the projection happens at the next UpdateMatrix.
        /// </summary>
        public static readonly DependencyProperty SrcX1Property = DependencyProperty.Register("SrcX1",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnSourceChanged)));

        public static readonly DependencyProperty SrcY1Property = DependencyProperty.Register("SrcY1",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnSourceChanged)));

        public static readonly DependencyProperty SrcX2Property = DependencyProperty.Register("SrcX2",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnSourceChanged)));

        public static readonly DependencyProperty SrcY2Property = DependencyProperty.Register("SrcY2",
            typeof(double),
            typeof(ItemSelection),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnSourceChanged)));

        public static readonly DependencyProperty LayoutViewProperty = DependencyProperty.Register("LayoutView", typeof(FrameworkElement),
            typeof(ItemSelection), new PropertyMetadata(null));

        /// <summary>
        /// Changing SelectionView recomputes at once, because the target space of the transform has
        /// changed.
        /// </summary>
        public static readonly DependencyProperty SelectionViewProperty = DependencyProperty.Register("SelectionView", typeof(FrameworkElement),
            typeof(ItemSelection), new PropertyMetadata(null ,new PropertyChangedCallback(OnSelectionViewChanged)));

        public static readonly DependencyProperty VisualProperty = DependencyProperty.Register("Visual", typeof(System.Windows.Media.Visual), typeof(ItemSelection),
            new PropertyMetadata(null));

        #endregion

        static void OnSelectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or non-UIElement new value skips the recomputation; UpdateMatrix itself also
            // requires a non-null SelectionView.
            if (e.NewValue is UIElement)
            {
                ItemSelection control = d as ItemSelection;
                if (control != null)
                {
                    control.UpdateMatrix();
                }

            }
           
        }
        /// <summary>
        /// Sets only the flag, so setting all four coordinates in a row costs a single
        /// recomputation instead of four.
        /// </summary>
        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
            ItemSelection control = d as ItemSelection;
            if (control != null)
            {
                control.mDirty = true;
            }
        }

        #region Properties
        public double SrcX1
        {
            get { return (double)GetValue(SrcX1Property); }
            set { SetValue(SrcX1Property, value); }
        }

        public double SrcY1
        {
            get { return (double)GetValue(SrcY1Property); }
            set { SetValue(SrcY1Property, value); }
        }

        public double SrcX2
        {
            get { return (double)GetValue(SrcX2Property); }
            set { SetValue(SrcX2Property, value); }
        }

        public double SrcY2
        {
            get { return (double)GetValue(SrcY2Property); }
            set { SetValue(SrcY2Property, value); }
        }

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public FrameworkElement LayoutView
        {
            get { return (FrameworkElement)GetValue(LayoutViewProperty); }
            set { SetValue(LayoutViewProperty, value); }
        }

        public FrameworkElement SelectionView
        {
            get { return (FrameworkElement)GetValue(SelectionViewProperty); }
            set { SetValue(SelectionViewProperty, value); }
        }

        public System.Windows.Media.Visual Visual
        {
            get { return (System.Windows.Media.Visual)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }

        #endregion

        public ItemSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The LayoutUpdated subscription lives only between Loaded and Unloaded, so an unloaded
        /// control does no work and is not kept referenced by the layout event.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated += OnLayoutUpdated;
        }


        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated -= OnLayoutUpdated;
        }

        /// <summary>
        /// LayoutUpdated can fire many times in a row; the flag lets only the first queue an
        /// update, and the flag is cleared after that update runs so later passes can queue the
        /// next one.
        /// </summary>
        public void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (!this.mIsUpdateMatrix)
            {
                this.mIsUpdateMatrix = true;
                // Loaded priority runs the update after the pending layout and render work, when
                // TransformToVisual reflects the final arrangement.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.UpdateMatrix();
                    this.mIsUpdateMatrix = false;
                }), DispatcherPriority.Loaded);
            }
        }

        private void UpdateMatrix()
        {
            // IsLoaded guards against computing a transform while the control is not in a live
            // visual tree.
            if (this.Visual != null && this.SelectionView != null && this.IsLoaded)
            {

                // TransformToVisual needs Visual and SelectionView to share a visual tree; the
                // result is treated as an affine Transform so its Matrix can be compared and
                // reused.
                GeneralTransform transform = this.Visual.TransformToVisual(this.SelectionView);
                Matrix value = ((Transform)transform).Value;

                // Both points are rewritten when the matrix differs from the last one stored or a
                // source point changed. For example, with a pure translation of (10,20) and
                // SrcX1,SrcY1 = (5,5), X1,Y1 becomes (15,25).
                if (mDirty || !value.Equals(mMatrix))
                {
                    mDirty = false;
                    this.mMatrix = value;
                    MatrixTransform mt = new MatrixTransform(value);
                    
                    Point pp = mt.Transform(new Point(SrcX1, SrcY1));
                    X1 = pp.X;
                    Y1 = pp.Y;

                    pp = mt.Transform(new Point(SrcX2, SrcY2));
                    X2 = pp.X;
                    Y2 = pp.Y;
                }
            }
        }

        /// <summary>
        /// The last matrix applied; UpdateMatrix compares each newly computed transform with it.
        /// </summary>
        private Matrix mMatrix;

        /// <summary>
        /// Handles clicks only from elements tagged with an ItemSelectionDesignerItem and carrying
        /// a CanvasItemContext data context; other clicks are left unhandled and keep routing.
        /// </summary>
        private void Line_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ele = e.Source as FrameworkElement;
            if (ele != null)
            {
                object tag = ele.Tag;
                if (tag is ItemSelectionDesignerItem)
                {
                    ItemSelectionDesignerItem item = (ItemSelectionDesignerItem)tag;
                    CanvasItemContext viewmodel = ele.DataContext as CanvasItemContext;
                    if (viewmodel == null)
                    {
                        return;
                    }
                    // The click is measured against the nearest ancestor of the layer's visual
                    // whose Tag is "VisualParent", not against this control.
                    FrameworkElement renderElement = GetVisualParent(viewmodel.Layer.Model.Visual);
                    // The rect defaults to the element's actual size from the origin; an element
                    // that implements IBoundsProvider replaces it with the original rect it
                    // returns for the layer visual's data context.
                    Rect rect = new Rect(0, 0, renderElement.ActualWidth, renderElement.ActualHeight);
                    IBoundsProvider boundsProvider = renderElement as IBoundsProvider;
                    if (boundsProvider != null)
                    {
                        rect = boundsProvider.GetOriginalRect(viewmodel.Layer.Model.Visual.DataContext);
                    }
                  
                    viewmodel.ChangeItemSelection(item, e.GetPosition(renderElement),rect);
                    // Marking the event handled stops it from reaching ancestors once the view
                    // model has taken the selection change.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree recursively, starting at the parent of view so view itself is
        /// never returned, and stops at the first FrameworkElement whose Tag equals the string
        /// "VisualParent"; it returns null at the root.
        /// </summary>
        private FrameworkElement GetVisualParent(DependencyObject view)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(view);

            if (parent != null)
            {
                FrameworkElement element = parent as FrameworkElement;
                if ( element!=null && element.Tag!=null && element.Tag.Equals("VisualParent"))
                {
                    return element;
                }

                return GetVisualParent(parent);
            }
            
            return null;
        }

        private bool mDirty = false;
        
        private bool mIsUpdateMatrix = false;

    }
}
