/*
 * Draws and drives an editing overlay for one vector shape on a WPF canvas. It copies the view
 * model's points into screen-space TransformedShapePoint entries, builds the outline geometry and
 * places a rotatable control box. It turns mouse input into marquee selection, point and handle
 * drags, box drags and rotation, and sculpt-brush strokes. Property and collection events on the
 * PointViewModel items set m_forceUpdate. ApplyTransform then refills m_transformedPoints before
 * redrawing the outline, box, sticky highlight and selection rings, which all read that list.
 * Mouse-down handlers freeze a drag transform and capture the mouse on Layer, mouse-move feeds the
 * view model, and mouse-up ends the gesture and drops the frozen transform.
 */
using Cocktail.Model.Layers;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace Cocktail.View
{
    public partial class ShapeManipulator : ManipulatorViewBase, ISculptManipulatorView
    {
        /// <summary>
        /// Screen-space copy of each point: the anchor and the absolute in and out handle
        /// positions, kept at the same index as Points. ApplyTransform resizes and refills it. Hit
        /// tests, selection rings, the sticky highlight and the segment search all read it, so its
        /// indices must stay aligned with the model's point indices.
        /// </summary>
        private readonly ObservableCollection<TransformedShapePoint> m_transformedPoints = new ObservableCollection<TransformedShapePoint>();
        /// <summary>
        /// Built once in the constructor with callbacks into this view; the brush circle and the
        /// state of a sculpt stroke belong to it.
        /// </summary>
        private readonly SculptBrushController m_sculptBrush;
        /// <summary>
        /// Ring ellipses this view added to Layer for selected points. They are tracked so
        /// UpdateSelectionRings removes exactly its own children before drawing new ones.
        /// </summary>
        private readonly List<Ellipse> m_selectionRings = new List<Ellipse>();
        /// <summary>
        /// True from BeginMarquee until the next left-button release on Layer; while set, mouse
        /// moves and the release go to the marquee and not to drags.
        /// </summary>
        private bool m_marqueeActive;
        /// <summary>
        /// Fixed corner of the marquee in SelectionView coordinates; the moving corner comes from
        /// each mouse event.
        /// </summary>
        private Point m_marqueeStart;

        /// <summary>
        /// Sub-path whose Closed value currently has OnClosedChanged attached. It is kept so the
        /// handler can be detached from the same instance later.
        /// </summary>
        private SubPathViewModel m_observedSubPath;
        /// <summary>
        /// Last picked point or handle; None with index -1 means nothing is sticky. The index
        /// refers into m_transformedPoints.
        /// </summary>
        private ShapeManipulatorViewModel.ShapeHandleKind m_stickyKind = ShapeManipulatorViewModel.ShapeHandleKind.None;
        private int m_stickyIndex = -1;
        /// <summary>
        /// Set when a box drag starts on the rotation handle, so mouse moves rotate the box instead
        /// of calling DragTo.
        /// </summary>
        private bool m_rotatingBox;
        /// <summary>
        /// Pivot of a box rotation in SelectionView coordinates, the same space as mouse positions.
        /// </summary>
        private Point m_rotationCenter;
        /// <summary>
        /// Angle in degrees from the pivot to the press point. Moves report the angle change from
        /// this start, not from the previous move.
        /// </summary>
        private double m_rotationStartAngle;
        /// <summary>
        /// Selection-to-visual transform frozen when a gesture begins. ToViewPoint prefers it over
        /// the live transform, so a drag keeps mapping through one transform while the shape moves
        /// under it. Mouse-up clears it.
        /// </summary>
        private GeneralTransform m_dragTransform;
        public ShapeManipulator()
        {
            InitializeComponent();
            // Publishes the private collection itself, so bindings see the same instance that
            // ApplyTransform fills.
            TransformedPoints = m_transformedPoints;
            // The brush gets its sculpt target from DataContext on each call. The other callbacks
            // map selection points to visual space, turn a world radius into a view length, test a
            // focus point against the control box plus padding, and capture, release and refresh
            // through this control.
            m_sculptBrush = new SculptBrushController(
                BrushCircle,
                () => GetSculptManipulator(),
                ToViewPoint,
                (screenPoint, worldRadius) =>
                {
                    // The view-space radius is the length of the mapped vector between the point
                    // and a point worldRadius to its right. Under a uniform scale of 0.5, a radius
                    // of 10 gives 5; rotation does not change the length.
                    Point center = ToViewPoint(screenPoint);
                    return (ToViewPoint(new Point(screenPoint.X + worldRadius, screenPoint.Y)) - center).Length;
                },
                (focus, padding) =>
                    focus.X >= BoxLeft - padding &&
                    focus.X <= BoxLeft + BoxWidth + padding &&
                    focus.Y >= BoxTop - padding &&
                    focus.Y <= BoxTop + BoxHeight + padding,
                () => Layer.CaptureMouse(),
                () => ReleaseLayerCapture(),
                () => RefreshVisual());
            // The sticky element is cleared and the old sub-path handler detached before any model
            // work. Handle visibility and rings are recomputed even when the new context is not a
            // ShapeManipulatorViewModel, so the overlay follows the missing model.
            DataContextChanged += (sender, eventArgs) =>
            {
                ClearStickyElement();
                ObserveActiveSubPath(null);
                if (eventArgs.OldValue is ShapeManipulatorViewModel oldModel)
                {
                    // The old model's handlers are detached so a replaced model no longer drives
                    // this view.
                    oldModel.PropertyChanged -= OnModelPropertyChanged;
                    oldModel.SelectionChanged -= OnSelectionChanged;
                }
                if (eventArgs.NewValue is ShapeManipulatorViewModel newModel)
                {
                    // Assigning Points runs PointsPropertyChangedCallback, which hooks every point
                    // and requests a forced redraw. This happens before the model's handlers are
                    // attached.
                    Points = newModel.Points;
                    // Revert to whole-shape mode whenever a shape (re-)enters this manipulator.
                    newModel.ResetToWholeShape();
                    newModel.PropertyChanged += OnModelPropertyChanged;
                    newModel.SelectionChanged += OnSelectionChanged;
                    // The layer may not be a ShapeLayerViewModel; then nothing is observed and the
                    // outline is drawn open.
                    ObserveActiveSubPath(newModel.Layer as ShapeLayerViewModel);
                }
                UpdateHandleVisibility();
                UpdateSelectionRings();
            };
        }

        /// <summary>
        /// Sequence of PointViewModel items. The change callback moves the collection and per-point
        /// handlers from the old value to the new one.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(IEnumerable),
            typeof(ShapeManipulator), new PropertyMetadata(null, PointsPropertyChangedCallback));


        /// <summary>
        /// Set once in the constructor to m_transformedPoints, for the point templates to bind to.
        /// </summary>
        public static readonly DependencyProperty TransformedPointsProperty = DependencyProperty.Register("TransformedPoints",
            typeof(ObservableCollection<TransformedShapePoint>),
            typeof(ShapeManipulator), new PropertyMetadata(null));


        /// <summary>
        /// The Box properties form the screen-space control box written by UpdateControlBox: the
        /// top-left of the rotated box, its scaled size, and its total rotation in degrees.
        /// </summary>
        public static readonly DependencyProperty BoxLeftProperty = DependencyProperty.Register("BoxLeft", typeof(double),
            typeof(ShapeManipulator), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BoxTopProperty = DependencyProperty.Register("BoxTop", typeof(double),
            typeof(ShapeManipulator), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BoxWidthProperty = DependencyProperty.Register("BoxWidth", typeof(double),
            typeof(ShapeManipulator), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BoxHeightProperty = DependencyProperty.Register("BoxHeight", typeof(double),
            typeof(ShapeManipulator), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BoxRotationProperty = DependencyProperty.Register("BoxRotation", typeof(double),
            typeof(ShapeManipulator), new PropertyMetadata(0.0));

        /// <summary>
        /// Collapsed by default and whenever the model cannot supply a frame; IsTransformHandleNear
        /// reports no hit unless it is Visible.
        /// </summary>
        public static readonly DependencyProperty BoxVisibilityProperty = DependencyProperty.Register("BoxVisibility",
            typeof(Visibility), typeof(ShapeManipulator), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// A selection change in the model redraws the rings at the current m_transformedPoints
        /// positions.
        /// </summary>
        private void OnSelectionChanged(object sender, System.EventArgs e)
        {
            UpdateSelectionRings();
        }
        /// <summary>
        /// Rebuilds the rings instead of moving them: every ring added earlier is removed, then one
        /// ring is added per selected index. The old rings are removed even when no
        /// ShapeManipulatorViewModel is present.
        /// </summary>
        private void UpdateSelectionRings()
        {
            foreach (var ellipse in m_selectionRings)
            {
                Layer.Children.Remove(ellipse);
            }
            m_selectionRings.Clear();

            var model = DataContext as ShapeManipulatorViewModel;
            if (model == null)
            {
                return;
            }

            foreach (int idx in model.SelectedIndices)
            {
                // Skips indices outside m_transformedPoints, such as a selection that still names
                // points which are no longer there.
                if (idx < 0 || idx >= m_transformedPoints.Count)
                {
                    continue;
                }
                var pt = m_transformedPoints[idx];
                // Rings ignore hit tests, so presses pass through to the point handles under them.
                var ring = new Ellipse { Width = 22, Height = 22, Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 128, 0)), StrokeThickness = 2.5, Fill = null, IsHitTestVisible = false };
                // The ring is centred on the anchor by subtracting half its size. An anchor at
                // (100, 40) gives a ring at left 89 and top 29.
                Canvas.SetLeft(ring, pt.X - ring.Width * 0.5);
                Canvas.SetTop(ring, pt.Y - ring.Height * 0.5);
                Layer.Children.Add(ring);
                m_selectionRings.Add(ring);
            }
        }
        /// <summary>
        /// Starts as a zero-size rectangle at the press point. Capturing on Layer sends later moves
        /// and the release to OnLayerMouseMove and OnLayerMouseUp, even outside the control.
        /// </summary>
        public void BeginMarquee(System.Windows.Point selectionViewStart)
        {
            m_marqueeActive = true;
            m_marqueeStart = selectionViewStart;
            UpdateMarquee(selectionViewStart, selectionViewStart);
            Layer.CaptureMouse();
        }
        /// <summary>
        /// Turns two corners into a top-left and a non-negative size, so dragging up or left works.
        /// For a=(50,80) and b=(20,100): left 20, top 80, width 30, height 20.
        /// </summary>
        private void UpdateMarquee(Point a, Point b)
        {
            Canvas.SetLeft(Marquee, System.Math.Min(a.X, b.X));
            Canvas.SetTop(Marquee, System.Math.Min(a.Y, b.Y));
            Marquee.Width = System.Math.Abs(a.X - b.X);
            Marquee.Height = System.Math.Abs(a.Y - b.Y);
            Marquee.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Replaces the selection with every anchor inside the inclusive rectangle from
        /// m_marqueeStart to b; in and out handles are not tested. An empty list is still passed,
        /// so a marquee over nothing clears the selection.
        /// </summary>
        private void ApplyMarqueeSelection(Point b)
        {
            var model = DataContext as ShapeManipulatorViewModel;
            if (model == null)
            {
                return;
            }

            double left = System.Math.Min(m_marqueeStart.X, b.X);
            double top = System.Math.Min(m_marqueeStart.Y, b.Y);
            double right = System.Math.Max(m_marqueeStart.X, b.X);
            double bottom = System.Math.Max(m_marqueeStart.Y, b.Y);

            var hits = new List<int>();
            for (int i = 0; i < m_transformedPoints.Count; i++)
            {
                var pt = m_transformedPoints[i];
                // Compares SelectionView mouse coordinates with the m_transformedPoints values
                // directly, with no further mapping.
                if (pt.X >= left && pt.X <= right && pt.Y >= top && pt.Y <= bottom)
                {
                    hits.Add(i);
                }
            }
            model.SetSelection(hits);
        }
        /// <summary>
        /// Reacts to three property names and ignores every other name.
        /// </summary>
        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A sculpt toggle only changes which handles show; the geometry is unchanged, so no
            // redraw is forced.
            if (e.PropertyName == "SculptMode")
            {
                UpdateHandleVisibility();
                return;
            }

            // Highlighting changes how the shape is drawn, so a forced redraw is scheduled after
            // handle visibility is updated.
            if (e.PropertyName == "HighlightShapes")
            {
                UpdateHandleVisibility();
                m_forceUpdate = true;
                ScheduleVisualUpdate();
                return;
            }

            // A new point list is assigned to Points, which moves the handlers to it. The observed
            // sub-path is then checked again against the layer's current ActiveSubPath.
            if (e.PropertyName == "Points" && DataContext is ShapeManipulatorViewModel model)
            {
                Points = model.Points;
                ObserveActiveSubPath(model.Layer as ShapeLayerViewModel);
                UpdateHandleVisibility();
            }
        }
        private void UpdateHandleVisibility()
        {
            var model = DataContext as ShapeManipulatorViewModel;
            // With no model, all three flags are false, so point handles stay visible. hasSubPaths
            // is true only for two or more sub-paths.
            bool sculpt = model?.SculptMode ?? false;
            bool whole = model?.WholeShapeMode ?? false;
            bool hasSubPaths = (model?.SubPathCount ?? 0) > 1;
            // Point handles are hidden while sculpting and in whole-shape mode on shapes with several sub-paths.
            PointsItems.Visibility = (sculpt || (whole && hasSubPaths)) ? Visibility.Collapsed : Visibility.Visible;
            // Leaving sculpt mode hides the brush circle, so it does not stay drawn after the mode
            // ends.
            if (!sculpt)
            {
                m_sculptBrush.Hide();
            }
        }

        private void ObserveActiveSubPath(ShapeLayerViewModel shape)
        {
            // Track the active sub-path's Closed property.
            SubPathViewModel active = shape?.ActiveSubPath;
            // Returns early when the active sub-path is the same instance, so repeated calls do
            // not add a second handler. A null shape or no active sub-path just detaches the old
            // handler.
            if (ReferenceEquals(active, m_observedSubPath))
            {
                return;
            }
            if (m_observedSubPath != null)
            {
                m_observedSubPath.Properties[SubPathViewModel.ClosedPropertyName].ValueChanged -= OnClosedChanged;
            }
            m_observedSubPath = active;
            if (m_observedSubPath != null)
            {
                m_observedSubPath.Properties[SubPathViewModel.ClosedPropertyName].ValueChanged += OnClosedChanged;
            }
        }
        /// <summary>
        /// Opening or closing the sub-path changes the outline and the segment count, so the next
        /// update is forced to rebuild them.
        /// </summary>
        private void OnClosedChanged(object sender, ValueChangedEventArgs e)
        {
            m_forceUpdate = true;
        }

        public System.Collections.IEnumerable Points
        {
            get => (System.Collections.IEnumerable)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }
        public ObservableCollection<TransformedShapePoint> TransformedPoints
        {
            get => (ObservableCollection<TransformedShapePoint>)GetValue(TransformedPointsProperty);
            set => SetValue(TransformedPointsProperty, value);
        }
        public double BoxLeft
        {
            get => (double)GetValue(BoxLeftProperty);
            set => SetValue(BoxLeftProperty, value);
        }
        public double BoxTop
        {
            get => (double)GetValue(BoxTopProperty);
            set => SetValue(BoxTopProperty, value);
        }
        public double BoxWidth
        {
            get => (double)GetValue(BoxWidthProperty);
            set => SetValue(BoxWidthProperty, value);
        }
        public double BoxHeight
        {
            get => (double)GetValue(BoxHeightProperty);
            set => SetValue(BoxHeightProperty, value);
        }
        public double BoxRotation
        {
            get => (double)GetValue(BoxRotationProperty);
            set => SetValue(BoxRotationProperty, value);
        }
        public Visibility BoxVisibility
        {
            get => (Visibility)GetValue(BoxVisibilityProperty);
            set => SetValue(BoxVisibilityProperty, value);
        }

        /// <summary>
        /// Old handlers come off before new ones go on. Items that are not PointViewModel become
        /// null, which ObservePoint and UnobservePoint ignore. A forced redraw is scheduled after
        /// every change of the property.
        /// </summary>
        private static void PointsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShapeManipulator frame)
            {
                if (e.OldValue is INotifyCollectionChanged oldObservable)
                {
                    oldObservable.CollectionChanged -= frame.OnPointsCollectionChanged;
                }

                if (e.OldValue is IEnumerable oldEnum)
                {
                    foreach (var item in oldEnum)
                    {
                        frame.UnobservePoint(item as PointViewModel);
                    }
                }

                if (e.NewValue is INotifyCollectionChanged newObservable)
                {
                    newObservable.CollectionChanged += frame.OnPointsCollectionChanged;
                }

                if (e.NewValue is IEnumerable newEnum)
                {
                    foreach (var item in newEnum)
                    {
                        frame.ObservePoint(item as PointViewModel);
                    }
                }

                frame.m_forceUpdate = true;
                frame.ScheduleVisualUpdate();
            }
        }
        protected override void OnControlLoaded()
        {
            // Layer handlers attached here are detached in OnControlUnloaded; the two lists must
            // stay paired. The preview (tunnelling) press reaches Layer before its child handles,
            // which lets the sticky check run first.
            Layer.MouseLeftButtonUp += OnLayerMouseUp;
            Layer.MouseMove += OnLayerMouseMove;
            Layer.PreviewMouseLeftButtonDown += OnLayerPreviewMouseDown;
            RequestBringIntoView += OnRequestBringIntoView;
        }

        protected override void OnControlUnloaded()
        {
            Layer.MouseLeftButtonUp -= OnLayerMouseUp;
            Layer.MouseMove -= OnLayerMouseMove;
            Layer.PreviewMouseLeftButtonDown -= OnLayerPreviewMouseDown;
            RequestBringIntoView -= OnRequestBringIntoView;
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marks every bring-into-view request handled, so it stops here and does not reach
            // ancestors.
            e.Handled = true;
        }
        /// <summary>
        /// Attaches one handler to seven point properties. UnobservePoint detaches the same seven,
        /// so both lists must change together.
        /// </summary>
        private void ObservePoint(PointViewModel pointViewModel)
        {
            if (pointViewModel == null)
            {
                return;
            }

            pointViewModel.Properties[nameof(PointViewModel.X)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.Y)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.InX)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.InY)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.OutX)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.OutY)].ValueChanged += OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.Smooth)].ValueChanged += OnPointPropertyChanged;
        }

        private void UnobservePoint(PointViewModel pointViewModel)
        {
            if (pointViewModel == null)
            {
                return;
            }

            pointViewModel.Properties[nameof(PointViewModel.X)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.Y)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.InX)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.InY)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.OutX)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.OutY)].ValueChanged -= OnPointPropertyChanged;
            pointViewModel.Properties[nameof(PointViewModel.Smooth)].ValueChanged -= OnPointPropertyChanged;
        }

        /// <summary>
        /// New items are hooked and removed items unhooked; either change only sets the force flag.
        /// Unlike the Points property callback, it does not call ScheduleVisualUpdate.
        /// </summary>
        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ObservePoint(item as PointViewModel);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    UnobservePoint(item as PointViewModel);
                }
            }
            m_forceUpdate = true;
        }
        private void OnPointPropertyChanged(object sender, ValueChangedEventArgs e)
        {
            m_forceUpdate = true;
        }
        /// <summary>
        /// Uses Count for an ICollection, returns 0 for null, and otherwise enumerates. It counts
        /// every item, not only PointViewModel ones.
        /// </summary>
        private int CountPoints()
        {
            if (Points is ICollection collection)
            {
                return collection.Count;
            }
            if (Points == null)
            {
                return 0;
            }
            int count = 0;
            foreach (var item in Points)
            {
                count++;
            }
            return count;
        }
        /// <summary>
        /// There is content once at least one point exists.
        /// </summary>
        protected override bool HasContent()
        {
            return CountPoints() > 0;
        }
        protected override void ApplyTransform(MatrixTransform transform)
        {
            // Re-arm the update cycle even while the anchors stay hidden.
            ScheduleVisualUpdate();

            // Without a ShapeManipulatorViewModel, m_transformedPoints, the outline and the box
            // are left unchanged; only the anchor layout work below runs.
            bool transformTabOpen = DataContext is ShapeManipulatorViewModel;
            if (!transformTabOpen)
            {
                // Only the per-frame work, so the overlay stays on the moving shape.
                UpdateAnchorLayoutTransforms();
                InvalidateControlBoxMarginOverhang();
                return;
            }

            // Cast needs every item in Points to be a PointViewModel.
            var points = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<PointViewModel>(Points));
            // Resizes in place by adding or removing at the end, so existing TransformedShapePoint
            // instances are reused. With five entries and three points, indices 4 and 3 are
            // removed.
            while (m_transformedPoints.Count < points.Count)
            {
                m_transformedPoints.Add(new TransformedShapePoint());
            }
            while (m_transformedPoints.Count > points.Count)
            {
                m_transformedPoints.RemoveAt(m_transformedPoints.Count - 1);
            }
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var t = m_transformedPoints[i];
                double x = (double)p.Properties[nameof(PointViewModel.X)].Value;
                double y = (double)p.Properties[nameof(PointViewModel.Y)].Value;
                Point ap = transform.Transform(new Point(x, y));
                t.X = ap.X;
                t.Y = ap.Y;

                // Handles are stored as offsets from the anchor and made absolute before
                // transforming; transforming the offset alone would drop the translation. An
                // anchor at (10, 20) with InX -5 and InY 0 maps the point (5, 20).
                double ix = (double)p.Properties[nameof(PointViewModel.InX)].Value;
                double iy = (double)p.Properties[nameof(PointViewModel.InY)].Value;
                Point ain = transform.Transform(new Point(x + ix, y + iy));
                t.InX = ain.X;
                t.InY = ain.Y;

                double ox = (double)p.Properties[nameof(PointViewModel.OutX)].Value;
                double oy = (double)p.Properties[nameof(PointViewModel.OutY)].Value;
                Point aout = transform.Transform(new Point(x + ox, y + oy));
                t.OutX = aout.X;
                t.OutY = aout.Y;

                // Smooth is false unless the stored value is a bool true.
                t.Smooth = p.Properties["Smooth"].Value is bool smooth && smooth;
            }
            // These run after the loop because the sticky highlight and the rings read the
            // refreshed m_transformedPoints.
            UpdateOutline(transform);
            UpdateControlBox(transform);
            UpdateStickyHighlight();
            UpdateSelectionRings();
        }
        /// <summary>
        /// The model frame is in shape space: left, top, width, height, and a rotation in degrees
        /// about the frame centre. The top-left corner is rotated about that centre, then mapped to
        /// the screen.
        /// </summary>
        private void UpdateControlBox(MatrixTransform transform)
        {
            var model = DataContext as ShapeManipulatorViewModel;
            if (model == null || !model.TryGetModelFrame(out double left, out double top, out double width, out double height, out double rotation))
            {
                BoxVisibility = Visibility.Collapsed;
                return;
            }

            // Example with left 0, top 0, width 100, height 50 and rotation 90: the centre is
            // (50,25) and the local corner (-50,-25). The rotated corner is (50+25, 25-50) =
            // (75,-25); under an identity transform that gives BoxLeft 75 and BoxTop -25.
            double cx = left + width * 0.5;
            double cy = top + height * 0.5;
            double radians = rotation * System.Math.PI / 180.0;
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            double localX = left - cx;
            double localY = top - cy;

            var rotatedTopLeft = new Point(cx + (localX * cos) - (localY * sin), cy + (localX * sin) + (localY * cos));
            Point topLeft = transform.Transform(rotatedTopLeft);
            Matrix matrix = transform.Matrix;
            // Scale is the length of each matrix row and the screen rotation is atan2(M12, M11). A
            // uniform scale of 2 with a 30° rotation gives scaleX 2, scaleY 2 and 30°, which is
            // added to the model rotation.
            double scaleX = System.Math.Sqrt((matrix.M11 * matrix.M11) + (matrix.M12 * matrix.M12));
            double scaleY = System.Math.Sqrt((matrix.M21 * matrix.M21) + (matrix.M22 * matrix.M22));
            double rotationDegrees = System.Math.Atan2(matrix.M12, matrix.M11) * 180.0 / System.Math.PI;

            BoxLeft = topLeft.X;
            BoxTop = topLeft.Y;
            BoxWidth = width * scaleX;
            BoxHeight = height * scaleY;
            BoxRotation = rotation + rotationDegrees;
            BoxVisibility = Visibility.Visible;
        }

        private void UpdateOutline(MatrixTransform transform)
        {
            // With fewer than two items, no curve can be drawn, so both path geometries are
            // cleared.
            if (CountPoints() < 2)
            {
                PathData.Data = null;
                WholeShapePathData.Data = null;
                return;
            }

            // Screen-space anchors and their control-handle positions.
            var controlPoints = new List<(Point anchor, Point inHandle, Point outHandle)>();
            foreach (var pointObj in Points)
            {
                if (!(pointObj is PointViewModel point))
                {
                    continue;
                }
                double x = (double)point.Properties[nameof(PointViewModel.X)].Value;
                double y = (double)point.Properties[nameof(PointViewModel.Y)].Value;
                double inX = (double)point.Properties[nameof(PointViewModel.InX)].Value;
                double inY = (double)point.Properties[nameof(PointViewModel.InY)].Value;
                double outX = (double)point.Properties[nameof(PointViewModel.OutX)].Value;
                double outY = (double)point.Properties[nameof(PointViewModel.OutY)].Value;

                controlPoints.Add((
                    transform.Transform(new Point(x, y)),
                    transform.Transform(new Point(x + inX, y + inY)),
                    transform.Transform(new Point(x + outX, y + outY))));
            }

            // Checked again because items that are not PointViewModel were skipped above, which
            // can leave fewer than two.
            if (controlPoints.Count < 2)
            {
                PathData.Data = null;
                WholeShapePathData.Data = null;
                return;
            }

            // Outline of the active sub-path, closed when its Closed property is set.
            var normalPath = new PathGeometry();
            // Built from Points through the transform passed in. Segment i runs from the out
            // handle of point i-1 through the in handle of point i.
            var normalFigure = new PathFigure { IsClosed = false, StartPoint = controlPoints[0].anchor };
            for (int i = 1; i < controlPoints.Count; i++)
            {
                var previous = controlPoints[i - 1];
                var current = controlPoints[i];
                normalFigure.Segments.Add(new BezierSegment(previous.outHandle, current.inHandle, current.anchor, true));
            }
            bool closed = false;
            var hostShape = (DataContext as ShapeManipulatorViewModel)?.Layer as ShapeLayerViewModel;
            if (hostShape?.ActiveSubPath != null)
            {
                // The sub-path stays open unless the layer has an ActiveSubPath whose Closed value
                // is true.
                closed = (bool)hostShape.ActiveSubPath.Properties[SubPathViewModel.ClosedPropertyName].Value;
            }
            // The closing segment needs more than two points, so a closed two-point sub-path is
            // drawn open here.
            if (closed && controlPoints.Count > 2)
            {
                var last = controlPoints[controlPoints.Count - 1];
                var first = controlPoints[0];
                normalFigure.Segments.Add(new BezierSegment(last.outHandle, first.inHandle, first.anchor, true));
                normalFigure.IsClosed = true;
            }
            normalPath.Figures.Add(normalFigure);
            bool wholeShapeMode = (DataContext as ShapeManipulatorViewModel)?.WholeShapeMode ?? false;
            // This geometry comes from the model ShapeLayer's sub-paths and the live
            // Visual-to-SelectionView transform, not from the transform passed in.
            PathGeometry wholePath = BuildSubPathGeometry(filled: false);
            // In whole-shape mode every sub-path is outlined; the single-curve outline is the fallback.
            WholeShapePathData.Data = wholeShapeMode && wholePath != null ? (Geometry)wholePath : normalPath;

            // Filled outline: EvenOdd with a figure per sub-path so holes punch out the fill.
            PathData.Data = BuildSubPathGeometry(filled: true) ?? normalPath;
        }

        /// <summary>
        /// Reads ShapePoint values from the model ShapeLayer, not the PointViewModel list. Returns
        /// null when there is no shape, Visual or SelectionView, when the live transform is not a
        /// Transform, or when no sub-path has two or more points.
        /// </summary>
        private PathGeometry BuildSubPathGeometry(bool filled)
        {
            var vm = DataContext as ShapeManipulatorViewModel;
            var shape = vm?.Layer?.Model as ShapeLayer;
            if (shape == null || Visual == null || SelectionView == null)
            {
                return null;
            }

            // Same display transform the point anchors use: world shape space → selection-view.
            if (!(Visual.TransformToVisual(SelectionView) is Transform transform))
            {
                return null;
            }
            Matrix mtx = transform.Value;

            var geometry = new PathGeometry();
            // EvenOdd is set only for the filled variant; the stroke-only geometry keeps the
            // default fill rule.
            if (filled)
            {
                geometry.FillRule = FillRule.EvenOdd;
            }

            foreach (var subPath in shape.SubPaths)
            {
                ObservableCollection<ShapePoint> points = subPath.Points;
                if (points.Count < 2)
                {
                    continue;
                }
                // The filled geometry closes every sub-path.
                bool subClosed = filled || subPath.IsClosed;

                // Per-sub-path rotation pivots on the centre of its anchor bounds.
                Matrix localMtx = mtx;
                // Rotations within 1e-9 of zero are skipped. GetSubPathBounds measures the Bézier
                // figure in untransformed shape space, so the pivot is the centre of the curve's
                // bounds.
                if (System.Math.Abs(subPath.Rotation) > 1e-9)
                {
                    Rect bounds = GetSubPathBounds(points, subPath.IsClosed);
                    if (!bounds.IsEmpty)
                    {
                        var rotation = Matrix.Identity;
                        rotation.RotateAt(subPath.Rotation, bounds.X + (bounds.Width * 0.5), bounds.Y + (bounds.Height * 0.5));
                        // Rotation is applied before the display matrix, so the sub-path turns in
                        // shape space and is then mapped to the screen.
                        localMtx = Matrix.Multiply(rotation, mtx);
                    }
                }

                // Segments are added unstroked, and the first anchor starts the figure.
                var figure = new PathFigure { IsClosed = subClosed, StartPoint = localMtx.Transform(new Point(points[0].X, points[0].Y)) };
                for (int i = 1; i < points.Count; i++)
                {
                    ShapePoint previous = points[i - 1];
                    ShapePoint current = points[i];
                    figure.Segments.Add(new BezierSegment(
                        localMtx.Transform(new Point(previous.X + previous.OutX, previous.Y + previous.OutY)),
                        localMtx.Transform(new Point(current.X + current.InX, current.Y + current.InY)),
                        localMtx.Transform(new Point(current.X, current.Y)),
                        false));
                }
                // Adds the closing segment for any closed sub-path, including one with two points,
                // unlike UpdateOutline and GetSubPathBounds, which need three.
                if (subClosed)
                {
                    ShapePoint last = points[points.Count - 1];
                    ShapePoint first = points[0];
                    figure.Segments.Add(new BezierSegment(
                        localMtx.Transform(new Point(last.X + last.OutX, last.Y + last.OutY)),
                        localMtx.Transform(new Point(first.X + first.InX, first.Y + first.InY)),
                        figure.StartPoint,
                        false));
                }
                geometry.Figures.Add(figure);
            }

            return geometry.Figures.Count > 0 ? geometry : null;
        }
        /// <summary>
        /// Returns Rect.Empty for fewer than two points, and the caller then skips the sub-path
        /// rotation. Bounds come from PathGeometry.Bounds, so the bulge of the curves counts, not
        /// only the anchors.
        /// </summary>
        private static Rect GetSubPathBounds(IList<ShapePoint> points, bool closed)
        {
            if (points.Count < 2)
            {
                return Rect.Empty;
            }
            var figure = new PathFigure { IsClosed = closed, StartPoint = new Point(points[0].X, points[0].Y) };
            for (int i = 1; i < points.Count; i++)
            {
                ShapePoint previous = points[i - 1];
                ShapePoint current = points[i];
                figure.Segments.Add(new BezierSegment(
                    new Point(previous.X + previous.OutX, previous.Y + previous.OutY),
                    new Point(current.X + current.InX, current.Y + current.InY),
                    new Point(current.X, current.Y),
                    false));
            }
            // Closes the figure only with more than two points, the same rule UpdateOutline uses.
            if (closed && points.Count > 2)
            {
                ShapePoint last = points[points.Count - 1];
                ShapePoint first = points[0];
                figure.Segments.Add(new BezierSegment(
                    new Point(last.X + last.OutX, last.Y + last.OutY),
                    new Point(first.X + first.InX, first.Y + first.InY),
                    figure.StartPoint,
                    false));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry.Bounds;
        }
        /// <summary>
        /// Maps a SelectionView point into Visual space through the frozen drag transform, or the
        /// live one when none is frozen. It returns the input unchanged when no transform exists or
        /// the transform throws.
        /// </summary>
        private Point ToViewPoint(Point selectionPoint)
        {
            GeneralTransform transform = m_dragTransform ?? GetSelectionToVisualTransform();
            if (transform != null)
            {
                try
                {
                    return transform.Transform(selectionPoint);
                }
                catch (System.InvalidOperationException)
                {
                    // A degenerate transform can be non-invertible; keep the raw point.
                }
            }
            return selectionPoint;
        }

        /// <summary>
        /// Returns null when Visual or SelectionView is missing or the transform call throws.
        /// Callers must handle a null result.
        /// </summary>
        private GeneralTransform GetSelectionToVisualTransform()
        {
            if (Visual != null && SelectionView != null)
            {
                try
                {
                    GeneralTransform transform = SelectionView.TransformToVisual(Visual);
                    // Undo the shape's rotation-in-progress so drags happen in its un-rotated frame.
                    if (transform is Transform selectionToVisual
                        && DataContext is ShapeManipulatorViewModel model
                        && model.TryGetFocusedRotation(out double focusedRotation, out Point focusedCenter)
                        && System.Math.Abs(focusedRotation) > 1e-9)
                    {
                        // Multiply(selectionToVisual, undo) applies the selection-to-visual
                        // mapping first. It then rotates by -focusedRotation about focusedCenter
                        // in visual space.
                        var undo = Matrix.Identity;
                        undo.RotateAt(-focusedRotation, focusedCenter.X, focusedCenter.Y);
                        return new MatrixTransform(Matrix.Multiply(selectionToVisual.Value, undo));
                    }
                    return transform;
                }
                catch (System.InvalidOperationException)
                {
                    // A degenerate live transform can be non-invertible; skip until it recovers.
                }
            }
            return null;
        }

        protected override Matrix AdjustDisplayMatrix(Matrix visualToSelection)
        {
            // Mirror the pre-rotation a rotation-in-progress puts on the visual, so the ring,
            // anchors and pivot stay screen-aligned while the shape spins.
            if (DataContext is ShapeManipulatorViewModel model
                && model.TryGetFocusedRotation(out double focusedRotation, out Point focusedCenter)
                && System.Math.Abs(focusedRotation) > 1e-9)
            {
                // Rotates by +focusedRotation before visualToSelection, the inverse of the
                // -focusedRotation used in GetSelectionToVisualTransform, so both mapping
                // directions agree during a rotation.
                var undo = Matrix.Identity;
                undo.RotateAt(focusedRotation, focusedCenter.X, focusedCenter.Y);
                return Matrix.Multiply(undo, visualToSelection);
            }
            return visualToSelection;
        }

        private void OnLayerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A marquee ends first and returns. The selection is applied from the release position
            // after capture is released.
            if (m_marqueeActive)
            {
                m_marqueeActive = false;
                Marquee.Visibility = Visibility.Collapsed;
                Layer.ReleaseMouseCapture();
                ApplyMarqueeSelection(e.GetPosition(SelectionView));
                e.Handled = true;
                return;
            }

            var model = DataContext as ShapeManipulatorViewModel;
            if (model != null)
            {
                // When m_sculptBrush.End() returns false, the model's drag is ended instead.
                if (!m_sculptBrush.End())
                {
                    model.EndDrag();
                }
                // Clears the rotation flag and the frozen transform, so the next gesture starts
                // from the live transform.
                m_rotatingBox = false;
                m_dragTransform = null;
                Layer.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The transform is frozen before TryBegin, so the brush's ToViewPoint callback uses it for
        /// the whole stroke. On refusal it is cleared, so later hovers use the live transform.
        /// </summary>
        public bool TryBeginSculptStroke(System.Windows.Point selectionViewPoint)
        {
            if (Visual == null)
            {
                return false;
            }
            m_dragTransform = GetSelectionToVisualTransform();
            if (m_sculptBrush.TryBegin(selectionViewPoint))
            {
                return true;
            }
            m_dragTransform = null;
            return false;
        }

        /// <summary>
        /// Moves the brush preview without starting a stroke.
        /// </summary>
        public void UpdateBrushAt(System.Windows.Point selectionViewPoint)
        {
            m_sculptBrush.Hover(selectionViewPoint);
        }

        /// <summary>
        /// Passes the wheel delta and cursor position to the brush, which resizes its radius.
        /// </summary>
        public void AdjustBrushRadius(int wheelDelta, System.Windows.Point selectionViewPoint)
        {
            m_sculptBrush.AdjustRadius(wheelDelta, selectionViewPoint);
        }
        private void OnLayerMouseMove(object sender, MouseEventArgs e)
        {
            // Order of checks: marquee, active sculpt stroke, brush hover, then model drag. The
            // first two return early.
            if (m_marqueeActive)
            {
                UpdateMarquee(m_marqueeStart, e.GetPosition(SelectionView));
                e.Handled = true;
                return;
            }

            if (m_sculptBrush.Active)
            {
                // Each stroke step forces an immediate UpdateVisualTransform rather than a
                // scheduled one, so the shape follows the brush.
                m_sculptBrush.Push(e.GetPosition(SelectionView));
                m_forceUpdate = true;
                UpdateVisualTransform();
                e.Handled = true;
                return;
            }
            // Hovering does not return, so a move in sculpt mode also reaches the drag handling
            // below.
            if (m_sculptBrush.SculptMode)
            {
                m_sculptBrush.Hover(e.GetPosition(SelectionView));
            }

            var model = DataContext as ShapeManipulatorViewModel;
            if (model != null && model.IsDragging)
            {
                if (m_rotatingBox)
                {
                    Point p = e.GetPosition(SelectionView);
                    // The mouse angle is measured around the saved pivot. With the pivot at
                    // (100,100), a start at (200,100) gives 0° and a mouse at (100,200) gives 90°,
                    // so RotateBoxBy(90) runs. Screen Y points down, so positive angles turn
                    // clockwise.
                    double angle = System.Math.Atan2(p.Y - m_rotationCenter.Y, p.X - m_rotationCenter.X) * 180d / System.Math.PI;
                    model.RotateBoxBy(angle - m_rotationStartAngle);
                    m_forceUpdate = true;
                    UpdateVisualTransform();
                }
                else
                {
                    // Mapped through the frozen transform before it is handed to the model.
                    Point viewPoint = ToViewPoint(e.GetPosition(SelectionView));
                    model.DragTo(viewPoint);
                }
                e.Handled = true;
            }
        }
        private void OnBoxHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handle kind comes from the Tag of the pressed element. Elements without a
            // ManipulatorHandle tag are ignored.
            if (e.Source is FrameworkElement fe && fe.Tag is ManipulatorHandle handle)
            {
                var model = DataContext as ShapeManipulatorViewModel;
                if (model != null && Visual != null)
                {
                    m_dragTransform = GetSelectionToVisualTransform();
                    Point point = ToViewPoint(e.GetPosition(SelectionView));
                    model.BeginBoxDrag(handle, point);
                    m_rotatingBox = handle == ManipulatorHandle.Rotation;
                    if (m_rotatingBox
                        && model.TryGetModelFrame(out double left, out double top, out double width, out double height, out double rotation))
                    {
                        // Screen position of the pivot and the starting mouse angle around it.
                        Point center = new Point(left + (width * 0.5), top + (height * 0.5));
                        // The frame centre is mapped from Visual to SelectionView, the space of
                        // the mouse positions compared with it during the rotation.
                        m_rotationCenter = Visual.TransformToVisual(SelectionView).Transform(center);
                        Point mouse = e.GetPosition(SelectionView);
                        m_rotationStartAngle = System.Math.Atan2(mouse.Y - m_rotationCenter.Y, mouse.X - m_rotationCenter.X) * 180d / System.Math.PI;
                    }

                    Layer.CaptureMouse();
                    e.Handled = true;
                }
            }
        }
        private void OnPointHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Ellipse handleEllipse)
            {
                var model = DataContext as ShapeManipulatorViewModel;
                if (model != null && Visual != null)
                {
                    // Walk up to the point's template root to find which point was hit.
                    var element = handleEllipse.Parent as FrameworkElement;
                    // Walks up the parents until it reaches the Canvas named PointRoot. That
                    // canvas's DataContext is the item, and its position in PointsItems.Items is
                    // the point index.
                    while (element != null && !(element is Canvas rootCanvas && rootCanvas.Name == "PointRoot"))
                    {
                        element = element.Parent as FrameworkElement;
                    }
                    if (element is Canvas pointRoot)
                    {
                        int index = PointsItems.Items.IndexOf(pointRoot.DataContext);
                        if (index >= 0)
                        {
                            // The in and out handles sit at child positions 3 and 4 of the point root.
                            var kind = ShapeManipulatorViewModel.ShapeHandleKind.Point;
                            // Any other child position counts as the anchor itself. The template's
                            // child order decides which ellipse is a handle.
                            if (handleEllipse.Parent is Canvas handleCanvas && handleCanvas.Parent is Canvas handleParent)
                            {
                                int childIndex = handleParent.Children.IndexOf(handleCanvas);
                                if (childIndex == 3)
                                {
                                    kind = ShapeManipulatorViewModel.ShapeHandleKind.InHandle;
                                }
                                else if (childIndex == 4)
                                {
                                    kind = ShapeManipulatorViewModel.ShapeHandleKind.OutHandle;
                                }
                            }
                            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                            // Shift-clicking an anchor toggles its selection and starts no drag.
                            if (kind == ShapeManipulatorViewModel.ShapeHandleKind.Point && shift)
                            {
                                model.ToggleSelection(index);
                                e.Handled = true;
                                return;
                            }
                            // Pressing an anchor that is already one of several selected keeps the
                            // selection for the drag; any other press replaces it with this index.
                            if (kind != ShapeManipulatorViewModel.ShapeHandleKind.Point || model.SelectedCount <= 1 || !model.IsPointSelected(index))
                            {
                                model.SetSelection(index);
                            }
                            // Freezes the transform, maps the press, starts the drag, then makes
                            // this element sticky so a later press near it resumes the drag.
                            m_dragTransform = GetSelectionToVisualTransform();
                            Point viewPoint = ToViewPoint(e.GetPosition(SelectionView));
                            model.BeginDrag(kind, index, viewPoint);
                            SetSticky(kind, index);
                            Layer.CaptureMouse();
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void OnOutlineMouseDown(object sender, MouseButtonEventArgs e)
        {
            var model = DataContext as ShapeManipulatorViewModel;
            if (model != null && Visual != null)
            {
                m_dragTransform = GetSelectionToVisualTransform();
                Point viewPoint = ToViewPoint(e.GetPosition(SelectionView));
                // A double-click on a shape with several sub-paths focuses the one under the mouse;
                // otherwise the whole shape is dragged.
                if (e.ClickCount >= 2 && model.SubPathCount > 1)
                {
                    // A miss (negative hit) falls through to a whole-shape drag. Focusing a
                    // sub-path does not capture the mouse.
                    int hit = model.HitTestSubPath(viewPoint);
                    if (hit >= 0)
                    {
                        model.FocusSubPath(hit);
                        e.Handled = true;
                        return;
                    }
                }
                // A whole-shape drag passes index -1 because no single point is involved.
                model.BeginDrag(ShapeManipulatorViewModel.ShapeHandleKind.WholeShape, -1, viewPoint);
                Layer.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// An out-of-range index publishes null to Globals.Instance.SelectedPoint, which clears it.
        /// A valid index is named with a one-based number, so index 0 becomes "Point 1".
        /// </summary>
        private static void ShowSelectedPoint(ShapeManipulatorViewModel model, int index)
        {
            PointViewModel selected = index >= 0 && index < model.Points.Count ? model.Points[index] : null;
            if (selected != null)
            {
                selected.SetDisplayName($"Point {index + 1}");
            }
            Globals.Instance.SelectedPoint = selected;
        }

        /// <summary>
        /// Returns up to three entries per point, in the order anchor, in, out. Handles that sit on
        /// their anchor are all reported, so collapsed handles give three entries for one spot.
        /// </summary>
        public List<(string, ShapeManipulatorViewModel.ShapeHandleKind, int)> GetPointElementsNear(System.Windows.Point selectionPoint)
        {
            var elements = new List<(string, ShapeManipulatorViewModel.ShapeHandleKind, int)>();
            for (int i = 0; i < m_transformedPoints.Count; i++)
            {
                var t = m_transformedPoints[i];
                if (IsNear(selectionPoint, t.X, t.Y)) { elements.Add(($"Point {i + 1}", ShapeManipulatorViewModel.ShapeHandleKind.Point, i)); }
                if (IsNear(selectionPoint, t.InX, t.InY)) { elements.Add(($"Point {i + 1} In", ShapeManipulatorViewModel.ShapeHandleKind.InHandle, i)); }
                if (IsNear(selectionPoint, t.OutX, t.OutY)) { elements.Add(($"Point {i + 1} Out", ShapeManipulatorViewModel.ShapeHandleKind.OutHandle, i)); }
            }
            return elements;
        }

        public bool IsTransformHandleNear(System.Windows.Point selectionPoint)
        {
            // Needs a visible box with a positive size. The Box values are already in screen
            // space, so no further scaling is applied.
            if (BoxVisibility != Visibility.Visible || BoxWidth <= 0 || BoxHeight <= 0)
            {
                return false;
            }

            // Corners, edge midpoints and the rotation handle, rotated with the box around its top-left.
            double radians = BoxRotation * System.Math.PI / 180.0;
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            double modelWidth = BoxWidth;
            double modelHeight = BoxHeight;
            // There are nine samples: four corners, four edge midpoints, and the rotation handle
            // 30 units above the top edge midpoint in the box frame.
            var samples = new (double x, double y)[]
            {
                (0, 0), (modelWidth * 0.5, 0), (modelWidth, 0),
                (0, modelHeight * 0.5), (modelWidth, modelHeight * 0.5),
                (0, modelHeight), (modelWidth * 0.5, modelHeight), (modelWidth, modelHeight),
                (modelWidth * 0.5, -30)
            };
            foreach (var sample in samples)
            {
                double px = BoxLeft + (sample.x * cos) - (sample.y * sin);
                double py = BoxTop + (sample.x * sin) + (sample.y * cos);
                // Uses a 14-unit radius, wider than the 11 used for points in IsNear.
                if ((selectionPoint - new Point(px, py)).Length <= 14)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Entry point for picking from outside: it selects index in the model, also for handle
        /// kinds, then makes the element sticky.
        /// </summary>
        public void SetStickyElement(ShapeManipulatorViewModel.ShapeHandleKind kind, int index)
        {
            (DataContext as ShapeManipulatorViewModel)?.SetSelection(index);
            SetSticky(kind, index);
        }
        /// <summary>
        /// Publishes the point through ShowSelectedPoint for handle kinds too, so the point that
        /// owns a handle becomes the selected point.
        /// </summary>
        private void SetSticky(ShapeManipulatorViewModel.ShapeHandleKind kind, int index)
        {
            m_stickyKind = kind;
            m_stickyIndex = index;
            var model = DataContext as ShapeManipulatorViewModel;
            if (model != null)
            {
                ShowSelectedPoint(model, index);
            }
            UpdateStickyHighlight();
        }
        public void ClearStickyElement()
        {
            m_stickyKind = ShapeManipulatorViewModel.ShapeHandleKind.None;
            m_stickyIndex = -1;
            UpdateStickyHighlight();
        }

        private void OnLayerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This is a tunnelling handler, so it runs before the handle handlers. A press near
            // the sticky element resumes its drag and is marked handled, so the child handlers do
            // not run.
            if (m_stickyKind == ShapeManipulatorViewModel.ShapeHandleKind.None) { return; }
            var model = DataContext as ShapeManipulatorViewModel;
            if (model == null || Visual == null) { return; }
            Point mousePoint = e.GetPosition(SelectionView);
            if (TryGetStickyPoint(out Point elementPoint) && IsNear(mousePoint, elementPoint.X, elementPoint.Y))
            {
                // No transform is frozen on this path, so ToViewPoint uses the live
                // selection-to-visual transform.
                Point viewPoint = ToViewPoint(mousePoint);
                model.BeginDrag(m_stickyKind, m_stickyIndex, viewPoint);
                Layer.CaptureMouse();
                e.Handled = true;
            }
            else
            {
                // A press anywhere else drops the sticky element and lets the press continue to
                // the other handlers.
                ClearStickyElement();
            }
        }

        private bool TryGetStickyPoint(out Point point)
        {
            // Returns false for an index outside m_transformedPoints and for None, WholeShape and
            // any other kind that is not a point or handle.
            point = default;
            if (m_stickyIndex < 0 || m_stickyIndex >= m_transformedPoints.Count) { return false; }
            var t = m_transformedPoints[m_stickyIndex];
            switch (m_stickyKind)
            {
                case ShapeManipulatorViewModel.ShapeHandleKind.Point: point = new Point(t.X, t.Y); return true;
                case ShapeManipulatorViewModel.ShapeHandleKind.InHandle: point = new Point(t.InX, t.InY); return true;
                case ShapeManipulatorViewModel.ShapeHandleKind.OutHandle: point = new Point(t.OutX, t.OutY); return true;
                default: return false;
            }
        }

        private void UpdateStickyHighlight()
        {
            if (StickyHighlight == null)
            {
                return;
            }
            // Only in and out handles get the highlight; an anchor kind hides it.
            if (m_stickyKind != ShapeManipulatorViewModel.ShapeHandleKind.None
                && m_stickyKind != ShapeManipulatorViewModel.ShapeHandleKind.Point
                && TryGetStickyPoint(out Point p))
            {
                Canvas.SetLeft(StickyHighlight, p.X - StickyHighlight.Width * 0.5);
                Canvas.SetTop(StickyHighlight, p.Y - StickyHighlight.Height * 0.5);
                StickyHighlight.Visibility = Visibility.Visible;
            }
            else
            {
                StickyHighlight.Visibility = Visibility.Collapsed;
            }
        }
        private bool IsNear(Point a, double x, double y)
        {
            // A fixed 11px hit radius in selection-view space.
            return (a - new Point(x, y)).Length <= 11;
        }

        /// <summary>
        /// Searches every segment of the active sub-path in screen space. It returns the segment
        /// index and parameter of the closest sample, and reports a hit when that sample lies
        /// within 10 units.
        /// </summary>
        public bool TryGetNearestSegment(System.Windows.Point selectionPoint, out int segmentIndex, out double t)
        {
            segmentIndex = -1;
            t = 0;
            int count = m_transformedPoints.Count;
            if (count < 2)
            {
                return false;
            }
            bool closed = (DataContext as ShapeManipulatorViewModel)?.Layer is ShapeLayerViewModel shapeLayer
                && shapeLayer.ActiveSubPath != null
                && (bool)shapeLayer.ActiveSubPath.Properties[SubPathViewModel.ClosedPropertyName].Value;
            // Closing adds a segment that wraps from the last point to the first through the
            // modulo. Four points give three segments when open and four when closed, the fourth
            // from index 3 to 0.
            int segmentCount = closed ? count : count - 1;
            double best = double.MaxValue;
            for (int i = 0; i < segmentCount; i++)
            {
                int next = (i + 1) % count;
                var a = m_transformedPoints[i];
                var b = m_transformedPoints[next];
                var p0 = new Point(a.X, a.Y);
                var p1 = new Point(a.OutX, a.OutY);
                var p2 = new Point(b.InX, b.InY);
                var p3 = new Point(b.X, b.Y);
                const int samples = 24;
                // Samples u from 1/24 to 23/24 and skips the endpoints, so t is never 0 or 1 and
                // an insert never lands on an existing anchor.
                for (int s = 1; s < samples; s++)
                {
                    double u = s / (double)samples;
                    Point samplePoint = CubicBezier(p0, p1, p2, p3, u);
                    double distance = (samplePoint - selectionPoint).Length;
                    if (distance < best)
                    {
                        best = distance;
                        segmentIndex = i;
                        t = u;
                    }
                }
            }
            return best <= 10;
        }

        /// <summary>
        /// Forwards to the model and does nothing when DataContext is not a
        /// ShapeManipulatorViewModel.
        /// </summary>
        public void InsertPointOnSegment(int segmentIndex, double t)
        {
            (DataContext as ShapeManipulatorViewModel)?.InsertPointOnSegment(segmentIndex, t);
        }
        /// <summary>
        /// Evaluates the cubic in Bernstein form. At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8,
        /// so the result is the midpoint-weighted mix of the four points.
        /// </summary>
        private static Point CubicBezier(Point p0, Point p1, Point p2, Point p3, double t)
        {
            double mt = 1 - t;
            double a = mt * mt * mt;
            double b = 3 * mt * mt * t;
            double c = 3 * mt * t * t;
            double d = t * t * t;
            return new Point(
                (a * p0.X) + (b * p1.X) + (c * p2.X) + (d * p3.X),
                (a * p0.Y) + (b * p1.Y) + (c * p2.Y) + (d * p3.Y));
        }
        private ISculptManipulator GetSculptManipulator()
        {
            // Returns null when DataContext does not implement ISculptManipulator; the brush reads
            // this through its callback.
            return DataContext as ISculptManipulator;
        }
        private void ReleaseLayerCapture()
        {
            Layer.ReleaseMouseCapture();
        }
        private void RefreshVisual()
        {
            // Forces the flag, then updates at once instead of scheduling, so brush changes show
            // without waiting.
            m_forceUpdate = true;
            UpdateVisualTransform();
        }
    }
}
