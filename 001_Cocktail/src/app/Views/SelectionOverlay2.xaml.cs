/*
 * Maps a selection given in LayoutView coordinates (SrcX1..SrcY2) into SelectionView coordinates,
 * publishing the two mapped corners as X1..Y2 and the mapping itself as VisualTransform. Changes
 * to the Src values only mark the control dirty. The work happens in UpdateTransform, which runs
 * when SelectionView is set and, while loaded, after layout updates, deferred through the
 * dispatcher and coalesced. It writes new values only when the dirty flag is set or the
 * layout-to-selection matrix has changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// 表示領域の調整用クラス。
    /// 図に表示している選択領域をD＆Dして、
    /// 表示領域を変更する。
    /// 
    /// ※キャンセル未対応
    /// </summary>
    public sealed partial class SelectionOverlay2 : UserControl
    {
        public SelectionOverlay2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 描画元。
        /// ChartCanvas.LayoutViewを想定。
        /// </summary>
        public static readonly DependencyProperty SrcX1Property =
            DependencyProperty.Register("SrcX1", typeof(double), typeof(SelectionOverlay2),
                new PropertyMetadata(0.0, OnCoordinatesChanged));

        /// <summary>
        /// Like SrcX1, the Src coordinates default to 0 and their change callback only sets the
        /// dirty flag; the mapped X/Y values follow at the next UpdateTransform.
        /// </summary>
        public static readonly DependencyProperty SrcY1Property =
            DependencyProperty.Register("SrcY1", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0, OnCoordinatesChanged));

        public static readonly DependencyProperty SrcX2Property =
            DependencyProperty.Register("SrcX2", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0, OnCoordinatesChanged));

        public static readonly DependencyProperty SrcY2Property =
            DependencyProperty.Register("SrcY2", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0, OnCoordinatesChanged));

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

        /// <summary>
        /// 描画の変更後の位置。
        /// Srcから遷移先を指定する。
        /// </summary>
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0));

        /// <summary>
        /// X1..Y2 have no change callback: they are outputs written by UpdateTransform, and a value
        /// set from outside is replaced at the next recompute.
        /// </summary>
        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(SelectionOverlay2), 
                new PropertyMetadata(0.0));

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

        /// <summary>
        /// SrcからDestに遷移するための変形行列。
        /// </summary>
        public static readonly DependencyProperty VisualTransformProperty =
            DependencyProperty.Register("VisualTransform", typeof(Transform), typeof(SelectionOverlay2), 
                new PropertyMetadata(Transform.Identity));

        /// <summary>
        /// Holds Transform.Identity until the first recompute; each recompute assigns a new
        /// MatrixTransform rather than changing the old one.
        /// </summary>
        public Transform VisualTransform
        {
            get { return (Transform)GetValue(VisualTransformProperty); }
            set { SetValue(VisualTransformProperty, value); }
        }

        #region インターフェイス

        /// <summary>
        /// LayoutView has no change callback, so setting it alone updates nothing until the next
        /// layout-driven update or SelectionView change.
        /// </summary>
        public static readonly DependencyProperty LayoutViewProperty =
            DependencyProperty.Register("LayoutView", typeof(FrameworkElement), typeof(SelectionOverlay2), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionViewProperty =
            DependencyProperty.Register("SelectionView", typeof(FrameworkElement), typeof(SelectionOverlay2),
                new PropertyMetadata(null, OnSelectionViewChanged));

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

        /// <summary>
        /// Only a non-null element triggers an UpdateTransform call; setting SelectionView to null
        /// leaves the last published values in place.
        /// </summary>
        private static void OnSelectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is UIElement)
            {
                SelectionOverlay2 owner = d as SelectionOverlay2;
                owner?.UpdateTransform();
            }
        }

        #endregion

        #region コントロールの位置変更とレイアウト更新の同期部分

        /// <summary>
        /// The dirty flag is what makes a Src change take effect when the layout is stable: without
        /// it the cached matrix would match and UpdateTransform would skip the recompute.
        /// </summary>
        private static void OnCoordinatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectionOverlay2 owner = d as SelectionOverlay2;
            if (owner != null)
            {
                owner._invailidate = true;
            }
        }

        private Matrix _cachedTransform;
        private bool _invailidate;
        private bool _isRelayoutPending;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated += OnLayoutUpdated;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated -= OnLayoutUpdated;
        }

        public void OnLayoutUpdated(object sender, System.EventArgs e)
        {
            // If three layout passes each raise LayoutUpdated before the dispatcher runs, the
            // first queues one UpdateTransform and the other two find the flag set and return.
            if (!_isRelayoutPending)
            {
                _isRelayoutPending = true;

                //再レイアウトをなるべくバッチで行う
                _ = Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateTransform();
                    // If the new X/Y values cause another layout pass, that pass can queue one
                    // more update, which finds an unchanged matrix and no dirty flag and writes
                    // nothing, so the cycle stops.
                    _isRelayoutPending = false;
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        private void UpdateTransform()
        {
            // Returning early leaves _invailidate as it is, so a Src change made before the views
            // are set or the control is loaded is still applied on a later call.
            if (LayoutView == null || SelectionView == null || !IsLoaded)
            {
                return;
            }

            Transform transform = (Transform)LayoutView.TransformToVisual(SelectionView);

            Matrix layoutTransform = transform.Value;
            // For example, scrolling the layout by 10 pixels changes the matrix offset and forces
            // a recompute even with unchanged Src values.
            if (_invailidate || !layoutTransform.Equals(_cachedTransform))
            {
                _invailidate = false;

                _cachedTransform = layoutTransform;
                VisualTransform = new MatrixTransform(layoutTransform);

                // With a matrix that scales by 2 and offsets by (10, 5), Src point (3, 4) maps to
                // (16, 13).
                Point p1 = VisualTransform.Transform(new Point(SrcX1, SrcY1));
                X1 = p1.X;
                Y1 = p1.Y;

                Point p2 = VisualTransform.Transform(new Point(SrcX2, SrcY2));
                X2 = p2.X;
                Y2 = p2.Y;
            }
        }

        #endregion
    }
}
