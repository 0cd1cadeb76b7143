/*
 * Draws a shape made of sub-paths of points as cubic Bezier figures in the XAML `ShapePath`
 * element. Assigning `SubPaths` subscribes the control to change events at three levels: the
 * collection, each sub-path, and each point. Any change then rebuilds the whole `PathGeometry`
 * from scratch. Each sub-path's own rotation is baked into its figure's coordinates. The whole
 * control is also turned by a shared `RotateTransform`, centred on the geometry's bounds at each
 * rebuild. `Fill`, `Stroke` and `StrokeThickness` are only stored and never trigger a rebuild.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail.Model.Layers;

namespace Cocktail.View
{
    public partial class ShapeControl : UserControl
    {
        /// <summary>
        /// Shared by the `Rotation` callback and `RequestGeometryRebuild`. The callback writes
        /// `Angle`, and the rebuild writes the centre, so changing the rotation alone never moves
        /// the pivot.
        /// </summary>
        private readonly RotateTransform _rotateTransform = new RotateTransform();

        public ShapeControl()
        {
            InitializeComponent();
            // Set as a render transform, the rotation turns the drawing without changing the size
            // that layout measures for the control.
            RenderTransform = _rotateTransform;
        }
        public static readonly DependencyProperty RotationProperty =DependencyProperty.Register(
                nameof(Rotation),
                typeof(double),
                typeof(ShapeControl),
                new PropertyMetadata(0.0, OnRotationChanged));

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }
        /// <summary>
        /// Only the angle is updated here. Until a rebuild has produced non-empty geometry, the
        /// pivot stays at the transform's default centre of (0,0).
        /// </summary>
        private static void OnRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShapeControl c)
                c._rotateTransform.Angle = (double)e.NewValue;
        }

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill),typeof(Brush),typeof(ShapeControl),new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke),typeof(Brush),typeof(ShapeControl),new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness),typeof(double),typeof(ShapeControl),new PropertyMetadata(1.0));

        /// <summary>
        /// Replacing the collection runs `OnGeometryInputsChanged`, which moves every event
        /// subscription from the old collection to the new one.
        /// </summary>
        public static readonly DependencyProperty SubPathsProperty = DependencyProperty.Register(nameof(SubPaths),typeof(System.Collections.ObjectModel.ObservableCollection<ShapeSubPath>),typeof(ShapeControl),new PropertyMetadata(
                    null,
                    OnGeometryInputsChanged));

        /// <summary>
        /// Shares the geometry callback; because its values are never collections, only the rebuild
        /// runs. With the default `EvenOdd` rule, a figure lying inside another one shows as a
        /// hole.
        /// </summary>
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register(nameof(FillRule),typeof(FillRule),typeof(ShapeControl),new PropertyMetadata(
                    FillRule.EvenOdd,
                    OnGeometryInputsChanged));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public System.Collections.ObjectModel.ObservableCollection<ShapeSubPath> SubPaths
        {
            get => (System.Collections.ObjectModel.ObservableCollection<ShapeSubPath>)GetValue(SubPathsProperty);
            set => SetValue(SubPathsProperty, value);
        }

        public FillRule FillRule
        {
            get => (FillRule)GetValue(FillRuleProperty);
            set => SetValue(FillRuleProperty, value);
        }

        /// <summary>
        /// Detaching from the old collection comes before attaching to the new one. Otherwise the
        /// old collection's items would keep raising rebuilds and keep a reference to this control
        /// through their handlers.
        /// </summary>
        private static void OnGeometryInputsChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ShapeControl? control = d as ShapeControl;
            if (control == null)
            {
                return;
            }

            if (e.OldValue is System.Collections.ObjectModel.ObservableCollection<ShapeSubPath> oldCollection)
            {
                control.DetachSubPaths(oldCollection);
            }

            if (e.NewValue is System.Collections.ObjectModel.ObservableCollection<ShapeSubPath> newCollection)
            {
                control.AttachSubPaths(newCollection);
            }

            control.RequestGeometryRebuild();
        }

        /// <summary>
        /// Hooks the collection first, then every sub-path already in it; sub-paths added later
        /// arrive through `SubPaths_CollectionChanged`.
        /// </summary>
        private void AttachSubPaths(System.Collections.ObjectModel.ObservableCollection<ShapeSubPath> subPaths)
        {
            subPaths.CollectionChanged += SubPaths_CollectionChanged;
            foreach (ShapeSubPath subPath in subPaths)
            {
                AttachSubPath(subPath);
            }
        }

        private void DetachSubPaths(System.Collections.ObjectModel.ObservableCollection<ShapeSubPath> subPaths)
        {
            subPaths.CollectionChanged -= SubPaths_CollectionChanged;
            foreach (ShapeSubPath subPath in subPaths)
            {
                DetachSubPath(subPath);
            }
        }

        /// <summary>
        /// Covers both point edits and points added or removed. Without the `Points` hook, newly
        /// added points would never get their own handler.
        /// </summary>
        private void AttachSubPath(ShapeSubPath subPath)
        {
            subPath.PropertyChanged += ShapeSubPathChanged;
            subPath.Points.CollectionChanged += SubPathPoints_CollectionChanged;

            foreach (ShapePoint point in subPath.Points)
            {
                point.PropertyChanged += ShapePointChanged;
            }
        }

        private void DetachSubPath(ShapeSubPath subPath)
        {
            subPath.PropertyChanged -= ShapeSubPathChanged;
            subPath.Points.CollectionChanged -= SubPathPoints_CollectionChanged;

            foreach (ShapePoint point in subPath.Points)
            {
                point.PropertyChanged -= ShapePointChanged;
            }
        }

        /// <summary>
        /// A Replace event carries both lists, so the new sub-path is hooked and the old one
        /// unhooked before the single rebuild.
        /// </summary>
        private void SubPaths_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object? item in e.NewItems)
                {
                    if (item is ShapeSubPath subPath)
                    {
                        AttachSubPath(subPath);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (object? item in e.OldItems)
                {
                    if (item is ShapeSubPath subPath)
                    {
                        DetachSubPath(subPath);
                    }
                }
            }

            RequestGeometryRebuild();
        }

        /// <summary>
        /// One handler serves the point collections of all sub-paths; `sender` is ignored because
        /// every change leads to the same full rebuild.
        /// </summary>
        private void SubPathPoints_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object? item in e.NewItems)
                {
                    if (item is ShapePoint point)
                    {
                        point.PropertyChanged += ShapePointChanged;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (object? item in e.OldItems)
                {
                    if (item is ShapePoint point)
                    {
                        point.PropertyChanged -= ShapePointChanged;
                    }
                }
            }

            RequestGeometryRebuild();
        }

        private void ShapeSubPathChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RequestGeometryRebuild();
        }

        private void ShapePointChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RequestGeometryRebuild();
        }

        /// <summary>
        /// Events raised off the UI thread are dropped here without rebuilding, and the drawing
        /// stays as it was until the next change on the UI thread.
        /// </summary>
        private void RequestGeometryRebuild()
        {
            if (!Dispatcher.CheckAccess())
            {
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<ShapeSubPath>? subPaths = SubPaths;
            if (subPaths == null)
            {
                ShapePath.Data = null;
                return;
            }

            PathGeometry geometry = new PathGeometry
            {
                FillRule = FillRule
            };

            foreach (ShapeSubPath subPath in subPaths)
            {
                System.Collections.ObjectModel.ObservableCollection<ShapePoint>? points = subPath.Points;
                // A figure needs at least one segment, so a sub-path with fewer than two points is
                // skipped and draws nothing.
                if (points == null || points.Count < 2)
                {
                    continue;
                }

                PathFigure figure = new PathFigure
                {
                    IsClosed = false,
                    StartPoint = new Point(points[0].X, points[0].Y)
                };

                for (int i = 1; i < points.Count; i++)
                {
                    ShapePoint prev = points[i - 1];
                    ShapePoint cur = points[i];

                    // Handles are offsets from their anchors: the previous point's out-handle and
                    // the current point's in-handle. For example, prev (0,0) with Out (10,0) and
                    // cur (20,10) with In (0,-10) give cp1 (10,0), cp2 (20,0) and end (20,10).
                    // Zero handles make the segment a straight line.
                    Point cp1 = new Point(prev.X + prev.OutX, prev.Y + prev.OutY);
                    Point cp2 = new Point(cur.X + cur.InX, cur.Y + cur.InY);

                    BezierSegment seg = new BezierSegment(cp1, cp2, new Point(cur.X, cur.Y), true);
                    figure.Segments.Add(seg);
                }

                // With exactly two points, `IsClosed` is ignored and the figure stays open.
                if (subPath.IsClosed && points.Count > 2)
                {
                    ShapePoint last = points[points.Count - 1];
                    ShapePoint first = points[0];

                    Point cp1 = new Point(last.X + last.OutX, last.Y + last.OutY);
                    Point cp2 = new Point(first.X + first.InX, first.Y + first.InY);

                    // The closing curve uses the last point's out-handle and the first point's
                    // in-handle, and ends exactly on `StartPoint`.
                    BezierSegment closeSeg = new BezierSegment(cp1, cp2, figure.StartPoint, true);
                    figure.Segments.Add(closeSeg);
                    figure.IsClosed = true;
                }

                // Applied per figure before it joins the geometry, so each sub-path turns about
                // its own centre rather than the shape's.
                ApplySubPathRotation(figure, subPath.Rotation);

                geometry.Figures.Add(figure);
            }

            // When every sub-path was skipped, `Data` is cleared instead of holding an empty
            // geometry, and the pivot keeps its previous centre.
            if (geometry.Figures.Count == 0)
            {
                ShapePath.Data = null;
                return;
            }

            ShapePath.Data = geometry;

            // The pivot is the centre of all figures after their own rotations. For example,
            // bounds (0,0,40,20) put it at (20,10).
            Rect bounds = geometry.Bounds;
            if (!bounds.IsEmpty)
            {
                _rotateTransform.CenterX = bounds.X + bounds.Width * 0.5;
                _rotateTransform.CenterY = bounds.Y + bounds.Height * 0.5;
            }
        }

        /// <summary>
        /// The rotation is in degrees, as `RotateTransform` expects. Values within 1e-9 of zero
        /// count as no rotation and leave the figure untouched.
        /// </summary>
        private static void ApplySubPathRotation(PathFigure figure, double rotation)
        {
            if (Math.Abs(rotation) < 0.000000001)
            {
                return;
            }

            // The bounds are measured through a throwaway geometry, which is then cleared so the
            // figure belongs to no collection when the caller adds it to the main geometry.
            PathGeometry figureGeometry = new PathGeometry();
            figureGeometry.Figures.Add(figure);
            Rect bounds = figureGeometry.Bounds;
            figureGeometry.Figures.Clear();

            if (bounds.IsEmpty)
            {
                return;
            }

            // For example, bounds (0,0,20,10) give centre (10,5). A 90-degree turn maps (x,y)
            // relative to the centre to (-y,x), so the point (20,10) moves to (5,15).
            RotateTransform transform = new RotateTransform(
                rotation,
                bounds.X + bounds.Width * 0.5,
                bounds.Y + bounds.Height * 0.5);

            figure.StartPoint = transform.Transform(figure.StartPoint);

            // The start point and all three points of each Bezier segment, both control points
            // included, are transformed, so curve shapes are kept. Every segment that
            // `RequestGeometryRebuild` builds is a `BezierSegment`, so none are skipped in
            // practice.
            foreach (PathSegment segment in figure.Segments)
            {
                BezierSegment? bezier = segment as BezierSegment;
                if (bezier == null)
                {
                    continue;
                }

                bezier.Point1 = transform.Transform(bezier.Point1);
                bezier.Point2 = transform.Transform(bezier.Point2);
                bezier.Point3 = transform.Transform(bezier.Point3);
            }
        }
    }
}
