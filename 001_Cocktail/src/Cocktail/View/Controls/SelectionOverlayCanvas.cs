/*
 * Maps a rectangle given in LayoutView's coordinate space into SelectionView's space and publishes
 * the result as RectLeft, RectTop, RectWidth and RectHeight, with the whole matrix exposed as
 * VisualTransform. A change to any Src property sets a force flag and posts one deferred recompute
 * on the dispatcher, so several changes in a row collapse into a single pass. Setting
 * SelectionView to an element recomputes at once. Each recompute asks WPF for the current
 * LayoutView-to-SelectionView matrix and writes the outputs only when that matrix differs from the
 * last one or a force is pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.Views
{
    public sealed class SelectionOverlayCanvas : Canvas
    {
        /// <summary>
        /// Matrix used in the last recompute that wrote outputs; a new matrix equal to it means
        /// nothing moved, so the outputs are left alone.
        /// </summary>
        private Matrix _lastMatrix;
        /// <summary>
        /// Set by every Src change so the next recompute writes outputs even when the matrix has
        /// not changed, because the rectangle itself moved.
        /// </summary>
        private bool _forceUpdate;
        /// <summary>
        /// True while a ProcessQueuedUpdate callback is waiting on the dispatcher; stops
        /// QueueUpdate from posting a second one.
        /// </summary>
        private bool _updateQueued;
        
        public SelectionOverlayCanvas() { }

        /// <summary>
        /// The four Src properties describe the rectangle in LayoutView coordinates; each one
        /// routes changes through OnSourceRectChanged.
        /// </summary>
        public static readonly DependencyProperty SrcLeftProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534693), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d, OnSourceRectChanged));
        public double SrcLeft
        {
            get { return (double)GetValue(SrcLeftProperty); }
            set { SetValue(SrcLeftProperty, value); }
        }
        public static readonly DependencyProperty SrcTopProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534743), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d, OnSourceRectChanged));
        public double SrcTop
        {
            get { return (double)GetValue(SrcTopProperty); }
            set { SetValue(SrcTopProperty, value); }
        }
        public static readonly DependencyProperty SrcWidthProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534720), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d, OnSourceRectChanged));
        public double SrcWidth
        {
            get { return (double)GetValue(SrcWidthProperty); }
            set { SetValue(SrcWidthProperty, value); }
        }
        public static readonly DependencyProperty SrcHeightProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534771), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d, OnSourceRectChanged));
        public double SrcHeight
        {
            get { return (double)GetValue(SrcHeightProperty); }
            set { SetValue(SrcHeightProperty, value); }
        }

        /// <summary>
        /// The four Rect properties are outputs written only by UpdateTransform, so they have no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty RectLeftProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534832), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d));

        public double RectLeft
        {
            get { return (double)GetValue(RectLeftProperty); }
            set { SetValue(RectLeftProperty, value); }
        }
        public static readonly DependencyProperty RectTopProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534819), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d));

        public double RectTop
        {
            get { return (double)GetValue(RectTopProperty); }
            set { SetValue(RectTopProperty, value); }
        }
        public static readonly DependencyProperty RectWidthProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534829), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d));

        public double RectWidth
        {
            get { return (double)GetValue(RectWidthProperty); }
            set { SetValue(RectWidthProperty, value); }
        }
        public static readonly DependencyProperty RectHeightProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66534877), typeof(double), typeof(SelectionOverlayCanvas), new PropertyMetadata(0.0d));

        public double RectHeight
        {
            get { return (double)GetValue(RectHeightProperty); }
            set { SetValue(RectHeightProperty, value); }
        }

        public static readonly DependencyProperty VisualTransformProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66528654), typeof(Transform), typeof(SelectionOverlayCanvas), new PropertyMetadata(Transform.Identity));

        public Transform VisualTransform
        {
            get { return (Transform)GetValue(VisualTransformProperty); }
            set { SetValue(VisualTransformProperty, value); }
        }

        /// <summary>
        /// Has no change callback, so setting LayoutView alone does not trigger a recompute.
        /// </summary>
        public static readonly DependencyProperty LayoutViewProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66528593), typeof(FrameworkElement), typeof(SelectionOverlayCanvas), new PropertyMetadata(null));

        public FrameworkElement LayoutView
        {
            get { return (FrameworkElement)GetValue(LayoutViewProperty); }
            set { SetValue(LayoutViewProperty, value); }
        }

        public static readonly DependencyProperty SelectionViewProperty
            = DependencyProperty.Register(ResourceStrings.Lookup(66528582), typeof(FrameworkElement), typeof(SelectionOverlayCanvas), new PropertyMetadata(null, OnSelectionViewChanged));

        public FrameworkElement SelectionView
        {
            get { return (FrameworkElement)GetValue(SelectionViewProperty); }
            set { SetValue(SelectionViewProperty, value); }
        }

        private static void OnSelectionViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a new UIElement value triggers the update; clearing SelectionView to null
            // leaves the outputs as they were.
            if (e.NewValue is UIElement element)
            {
                if (sender is SelectionOverlayCanvas control)
                {
                    // This call is not forced, so if the matrix equals _lastMatrix and no Src
                    // change is pending, nothing is rewritten.
                    control.UpdateTransform();
                }
            }
        }

        private static void OnSourceRectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SelectionOverlayCanvas overlay)
            {
                // The flag is set before queueing so the deferred pass writes even when the matrix
                // is unchanged.
                overlay._forceUpdate = true;
                overlay.QueueUpdate();
            }
        }

        private void QueueUpdate()
        {
            if (!this._updateQueued)
            {
                this._updateQueued = true;
                // Loaded priority runs after pending layout and render work, so TransformToVisual
                // sees the elements' current positions.
                this.Dispatcher.BeginInvoke(new Action(ProcessQueuedUpdate), DispatcherPriority.Loaded);
            }
        }

        private void UpdateTransform()
        {
            // Without both views nothing happens, and a pending _forceUpdate stays set for the
            // next pass.
            if (this.LayoutView != null && this.SelectionView != null)
            {
                try
                {
                    // Any exception here, such as TransformToVisual failing when the views share
                    // no common ancestor, lands in the catch below and leaves outputs and flags
                    // unchanged.
                    var matrix = ((Transform)this.LayoutView.TransformToVisual(this.SelectionView)).Value;
                    if (this._forceUpdate || !matrix.Equals(this._lastMatrix))
                    {
                        this._forceUpdate = false;
                        this._lastMatrix = matrix;
                        VisualTransform = new MatrixTransform(matrix);

                        // Only two corners are mapped. Example: a scale of 2 with offset (10,5)
                        // and Src (3,4,6,8) gives start (16,13) and end (9,12) mapped to (28,29),
                        // so width 12 and height 16; a flipping transform gives negative sizes.
                        var startPoint = VisualTransform.Transform(new Point(this.SrcLeft, this.SrcTop));
                        this.RectTop = startPoint.Y;
                        this.RectLeft = startPoint.X;

                        var endPoint = VisualTransform.Transform(new Point(this.SrcLeft + this.SrcWidth, this.SrcTop + this.SrcHeight));

                        this.RectWidth = endPoint.X - this.RectLeft;
                        this.RectHeight = endPoint.Y - this.RectTop;
                    }
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// The flag is cleared after the pass, so any later Src change posts a fresh callback.
        /// </summary>
        private void ProcessQueuedUpdate()
        {
            UpdateTransform();
            this._updateQueued = false;
        }
    }
}
