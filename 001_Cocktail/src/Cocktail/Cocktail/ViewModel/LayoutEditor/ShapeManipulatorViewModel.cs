using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;
    using Cocktail.Model.Layers;
    using Velmetix.Core;

    /// <summary>
    /// Editable state for a variable-topology <see cref="ShapeLayerViewModel"/>: open or
    /// closed chains of draggable anchor points, each with independent in/out bezier handles.
    /// Point coordinates are absolute model coordinates; every gesture runs inside one atomic
    /// undo operation so drag-frames coalesce to a single undo entry.
    /// </summary>
    public class ShapeManipulatorViewModel : ManipulatorViewModel, ISculptManipulator
    {
        /// <summary>
        /// Which part of the editable path a drag grabbed. <see cref="Point"/> moves the
        /// anchor; <see cref="InHandle"/>/<see cref="OutHandle"/> move one bezier handle
        /// (mirroring the other one on a smooth point); <see cref="WholeShape"/> moves
        /// every point together.
        /// </summary>
        public enum ShapeHandleKind
        {
            None,
            Point,
            InHandle,
            OutHandle,
            WholeShape
        }

        private SyncedCollection<PointViewModel> points;
        private PointSelection pointSelection;
        private ShapeLayerViewModel shapeLayer;
        private bool editWholeShape = true;

        /// <summary>
        /// The points a whole-shape or bounding-box drag updates, captured when the gesture begins.
        /// </summary>
        private List<PointViewModel> dragPoints;
        private List<DragSnapshot> boxDragBase;
        private ManipulatorHandle boxDragHandle = ManipulatorHandle.None;
        private double boxFixedLeft, boxFixedTop, boxOldW, boxOldH;
        /// <summary>Captured at a bounding-box drag start.</summary>
        private double boxStartRotation, boxStartSubpathRotation;
        /// <summary>The bounding-box center at a drag start — the pivot of a center-anchored resize.</summary>
        private Point boxCenter;

        /// <summary>
        /// Snapshot of a point's geometric properties captured when a bounding-box drag begins;
        /// the source every frame of the drag is computed from.
        /// </summary>
        private struct DragSnapshot
        {
            /// <summary>
            /// In and Out values are offsets from the anchor, not absolute positions.
            /// </summary>
            public double X, Y, InX, InY, OutX, OutY;
        }

        private bool isMultiSelectMoveGesture;
        private List<(int, Point)> multiSelectDragBase;
        /// <summary>
        /// A 10-unit width gives outlines a hit band about 5 units either side.
        /// </summary>
        private readonly Pen hitTestPen = new Pen(Brushes.Black, 10);
        private int activeIndex = -1;
        private ShapeHandleKind handleKind = ShapeHandleKind.None;
        /// <summary>Model point under the pointer when a drag gesture began (for delta-based drags).</summary>
        private Point dragStart;
        /// <summary>
        /// The dragged anchor, or the dragged handle's offset, as it was when the drag began —
        /// the fixed source every frame is computed from, so frames can't compound.
        /// </summary>
        private Point dragBasePoint;
        private List<Point> dragBasePoints;
        private bool sculptMode;
        private SculptTool sculptTool;
        private bool relaxing;
        private long lastRelaxTick;
        private SculptSession sculptSession;

        public ShapeManipulatorViewModel(LayerViewModel layer, LayoutViewModel parentLayout)
            : base(layer, parentLayout)
        {
            if (layer is ShapeLayerViewModel typedLayer)
            {
                shapeLayer = typedLayer;
                points = typedLayer.Points;
                typedLayer.PropertyChanged += OnShapeLayerPropertyChanged;
            }
        }

        /// <summary>Re-points to the active subpath after add/cycle/remove.</summary>
        private void OnShapeLayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ShapeLayerViewModel.Points) || shapeLayer is null)
                return;

            // Follow the add/cycle/remove changes to whichever subpath is now active.
            points = shapeLayer.Points;
            // The sculpt session holds the previous subpath's point collection, so it is dropped
            // and rebuilt on the next push.
            sculptSession = null;
            // Selected indices referred to the previous subpath's points.
            PointSelection?.Clear();
            OnPropertyChanged(nameof(Points));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Forwarded from <see cref="ShapeLayerViewModel"/> for the editor's top-bar cycle button.</summary>
        public int SubPathCount => shapeLayer?.SubPathCount ?? 0;
        public int ActiveSubPathIndex => shapeLayer?.ActiveSubPathIndex ?? 0;
        public void CycleActiveSubPath() => shapeLayer?.CycleActiveSubPath();

        /// <summary>True in "Whole shape" mode (default): bounds, handles and body drag cover every subpath.</summary>
        public bool WholeShapeMode => editWholeShape;

        /// <summary>Switches to subpath focus mode for <paramref name="index"/>.</summary>
        public void FocusSubPath(int index)
        {
            // An out-of-range index is ignored and the mode stays as it was.
            if (shapeLayer is null || index < 0 || index >= shapeLayer.SubPathCount)
                return;

            editWholeShape = false;
            shapeLayer.ActiveSubPathIndex = index;
            points = shapeLayer.Points;
            // The same resets as on a subpath change: a stale sculpt session and stale selection
            // indices are dropped.
            sculptSession = null;
            PointSelection?.Clear();
            OnPropertyChanged(nameof(WholeShapeMode));
            OnPropertyChanged(nameof(Points));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Switches back to whole-shape mode without changing the active subpath.</summary>
        public void ResetToWholeShape()
        {
            // Unlike ExitSubPathFocus, this keeps the selection and raises neither Points nor
            // SelectionChanged.
            if (editWholeShape)
                return;

            editWholeShape = true;
            OnPropertyChanged(nameof(WholeShapeMode));
        }

        /// <summary>
        /// Returns to whole-shape mode, e.g. when the editor is closed while focused on a
        /// subpath, and clears the point selection.
        /// </summary>
        public void ExitSubPathFocus()
        {
            if (editWholeShape)
                return;

            editWholeShape = true;
            PointSelection?.Clear();
            OnPropertyChanged(nameof(WholeShapeMode));
            OnPropertyChanged(nameof(Points));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every point whose geometry a body/box drag updates: the active subpath in subpath
        /// focus mode, or — in whole-shape mode — every subpath.
        /// </summary>
        private List<PointViewModel> CollectDragPoints()
        {
            // Whole-shape order is subpath by subpath, each in point order; box-drag snapshots
            // rely on this order staying fixed.
            if (editWholeShape && shapeLayer is not null)
            {
                List<PointViewModel> all = new List<PointViewModel>();
                foreach (SubPathViewModel subPathViewModel in shapeLayer.SubPaths)
                {
                    foreach (PointViewModel p in subPathViewModel.Points)
                    {
                        all.Add(p);
                    }
                }

                return all;
            }

            // A copy, so later inserts or removals in the collection don't change the list a drag
            // captured.
            return points == null ? new List<PointViewModel>() : new List<PointViewModel>(points);
        }

        /// <summary>The active subpath's points.</summary>
        public SyncedCollection<PointViewModel> Points => points;

        /// <summary>True while any editor drag gesture — point, handle, whole-shape, bounding-box, sculpt or relax — is in progress.</summary>
        public bool IsDragging =>
            handleKind != ShapeHandleKind.None
            || boxDragHandle != ManipulatorHandle.None
            || (sculptSession?.Active ?? false)
            || relaxing;

        public bool SculptMode
        {
            get => sculptMode;
            set
            {
                sculptMode = value;
                OnPropertyChanged(nameof(SculptMode));
            }
        }

        public SculptTool SculptTool
        {
            get => sculptTool;
            set
            {
                sculptTool = value;
                OnPropertyChanged(nameof(SculptTool));
            }
        }

        /// <summary>
        /// Created on first use. The count callback reads the current points, so selection bounds
        /// follow the active subpath.
        /// </summary>
        private PointSelection PointSelection => pointSelection ??= CreatePointSelection();

        /// <summary>
        /// Fires when the selection *membership* changes — not when the same points
        /// are reselected. The selection collection carries that rule.
        /// </summary>
        public event EventHandler SelectionChanged;

        private PointSelection CreatePointSelection()
        {
            PointSelection selection = new PointSelection(GetSelectablePointCount);
            selection.Changed += OnSelectionCollectionChanged;
            return selection;
        }

        /// <summary>Current selection.</summary>
        public IReadOnlyCollection<int> SelectedIndices => PointSelection.Indices;

        public int SelectedCount => PointSelection.Count;

        public bool IsPointSelected(int index) => PointSelection.Contains(index);

        /// <summary>Mouse-down behavior: replaces selection with a single point.</summary>
        public void SetSelection(int index) => PointSelection.Set(index);

        /// <summary>Replaces selection with multiple points (rubber-band select, select-all).</summary>
        public void SetSelection(IEnumerable<int> indices) => PointSelection.Set(indices);

        /// <summary>Shift+click / rubber-band union: add points without removing.</summary>
        public void AddToSelection(IEnumerable<int> indices) => PointSelection.Add(indices);

        /// <summary>Shift+click toggle a single point.</summary>
        public void ToggleSelection(int index) => PointSelection.Toggle(index);

        public void ClearSelection() => PointSelection.Clear();

        private bool IsValidIndex(int index) => points != null && index >= 0 && index < points.Count;

        /// <summary>
        /// Moves the whole selection by a delta in model units (arrow keys). Single
        /// atomic operation = one undo step even for a multi-point nudge.
        /// </summary>
        public void NudgeSelected(double dx, double dy)
        {
            if (points == null || PointSelection.Count == 0)
                return;

            RunAtomic(() =>
            {
                foreach (int i in PointSelection.Indices)
                {
                    // The selection can hold indices beyond the current point count; those are
                    // skipped. Nudges are not snapped.
                    if (!IsValidIndex(i))
                        continue;

                    PointViewModel p = points[i];
                    p.Properties[nameof(PointViewModel.X)].Value = (double)p.Properties[nameof(PointViewModel.X)].Value + dx;
                    p.Properties[nameof(PointViewModel.Y)].Value = (double)p.Properties[nameof(PointViewModel.Y)].Value + dy;
                }
            });
        }

        /// <summary>
        /// Sets the selection back to corner points. Selected points are reset; when nothing
        /// is selected, the full set resets. One atomic undo step.
        /// </summary>
        public void ResetHandlesOnSelection()
        {
            if (points == null || points.Count == 0)
                return;

            IEnumerable<int> targets = PointSelection.Count > 0
                ? PointSelection.Snapshot()
                : Enumerable.Range(0, points.Count);

            RunAtomic(() =>
            {
                foreach (int i in targets)
                {
                    if (!IsValidIndex(i))
                        continue;

                    PointViewModel p = points[i];
                    // Zero offsets make both adjacent segments meet the anchor without curvature.
                    // The Smooth flag is not touched.
                    p.Properties[nameof(PointViewModel.InX)].Value = 0.0;
                    p.Properties[nameof(PointViewModel.InY)].Value = 0.0;
                    p.Properties[nameof(PointViewModel.OutX)].Value = 0.0;
                    p.Properties[nameof(PointViewModel.OutY)].Value = 0.0;
                }
            });
        }

        /// <summary>Runs mutations as one atomic undo step unless one is already open.</summary>
        private void RunAtomic(Action mutations)
        {
            // When an atomic operation is already open (e.g. during a drag), the mutations join it
            // and this method leaves it open. Only the call that opened an operation closes it.
            bool alreadyInAtomic = Layout.UndoContext.InAtomicOperation;
            if (!alreadyInAtomic)
                Layout.UndoContext.StartAtomicOperation();

            mutations();

            if (!alreadyInAtomic)
                Layout.UndoContext.EndAtomicOperation();
        }

        /// <summary>
        /// Sets corner vs smooth curvature for the selection (every point when nothing is
        /// selected). A point made smooth gets its handles mirrored. One atomic undo step.
        /// </summary>
        public void SetSmoothOnSelection(bool smooth)
        {
            if (points == null)
                return;

            IEnumerable<int> targets = PointSelection.Count > 0
                ? PointSelection.Snapshot()
                : Enumerable.Range(0, points.Count);

            RunAtomic(() =>
            {
                foreach (int i in targets)
                {
                    if (!IsValidIndex(i))
                        continue;

                    PointViewModel p = points[i];
                    // Clearing smooth leaves the handles where they are.
                    p.Properties[nameof(PointViewModel.Smooth)].Value = smooth;
                    if (smooth)
                        // Reflect the opposite handle of the now-smooth pair.
                        MirrorOppositeHandle(p);
                }
            });
        }

        /// <summary>
        /// True when every selected point (every point when nothing is selected) is smooth;
        /// false for an empty shape.
        /// </summary>
        public bool SelectionAllSmooth()
        {
            if (points == null || points.Count == 0)
                return false;

            IEnumerable<int> targets = PointSelection.Count > 0
                ? PointSelection.Indices
                : Enumerable.Range(0, points.Count);

            foreach (int i in targets)
            {
                // Stale indices are ignored, so a selection holding only stale indices reports
                // true.
                if (IsValidIndex(i) && !IsSmooth(points[i]))
                    return false;
            }

            return true;
        }

        private static bool IsSmooth(PointViewModel p)
        {
            // A value that isn't a bool counts as not smooth.
            return p.Properties[nameof(PointViewModel.Smooth)].Value is bool b && b;
        }

        /// <summary>
        /// Mirrors the in-handle onto the out-handle, or, when the in-handle is zero, the
        /// out-handle onto the in-handle.
        /// </summary>
        private static void MirrorOppositeHandle(PointViewModel p)
        {
            double inX = (double)p.Properties[nameof(PointViewModel.InX)].Value;
            double inY = (double)p.Properties[nameof(PointViewModel.InY)].Value;
            double outX = (double)p.Properties[nameof(PointViewModel.OutX)].Value;
            double outY = (double)p.Properties[nameof(PointViewModel.OutY)].Value;

            // A non-zero in-handle wins. If both handles are zero the point is left unchanged.
            if (inX != 0 || inY != 0)
            {
                p.Properties[nameof(PointViewModel.OutX)].Value = -inX;
                p.Properties[nameof(PointViewModel.OutY)].Value = -inY;
            }
            else if (outX != 0 || outY != 0)
            {
                p.Properties[nameof(PointViewModel.InX)].Value = -outX;
                p.Properties[nameof(PointViewModel.InY)].Value = -outY;
            }
        }

        /// <summary>
        /// Projects the selected anchor points, taken in index order, onto the line through
        /// the first and the last of them. Only anchors move, never their handles. Needs at
        /// least three selected points. One atomic undo step.
        /// </summary>
        public void StraightenSelection()
        {
            if (points == null)
                return;

            List<int> indices = PointSelection.Indices.Where(IsValidIndex).OrderBy(i => i).ToList();
            if (indices.Count < 3)
                return;

            Point first = GetPointCoords(indices[0]);
            Point last = GetPointCoords(indices[indices.Count - 1]);
            Vector span = last - first;
            double lengthSquared = span.LengthSquared;
            // When the first and last points coincide there is no line to project onto.
            if (lengthSquared < 1e-6)
                return;

            RunAtomic(() =>
            {
                // Project each inner point onto the first->last line.
                for (int n = 1; n < indices.Count - 1; n++)
                {
                    // Vector.Multiply of two vectors is the dot product, so t is the projection
                    // parameter along first→last. It is not clamped, so a point beyond either end
                    // stays beyond it. Example: first (0,0), last (10,0), point (4,3) gives t =
                    // 0.4 and lands at (4,0).
                    double t = Vector.Multiply(GetPointCoords(indices[n]) - first, span) / lengthSquared;
                    SetPointCoords(indices[n], first + t * span);
                }
            });
        }

        /// <summary>
        /// Spaces the selected anchor points, taken in index order, evenly on the line between
        /// the first and the last of them, which stay where they are. One atomic undo step.
        /// </summary>
        public void DistributeSelection()
        {
            if (points == null)
                return;

            List<int> indices = PointSelection.Indices.Where(IsValidIndex).OrderBy(i => i).ToList();
            if (indices.Count < 3)
                return;

            Point first = GetPointCoords(indices[0]);
            Point last = GetPointCoords(indices[indices.Count - 1]);

            RunAtomic(() =>
            {
                for (int n = 1; n < indices.Count - 1; n++)
                {
                    // Spacing follows index order, not current position. Example: four selected
                    // points put the inner two at t = 1/3 and 2/3.
                    double t = (double)n / (indices.Count - 1);
                    SetPointCoords(indices[n], first + t * (last - first));
                }
            });
        }

        private void SetPointCoords(int index, Point value)
        {
            points[index].Properties[nameof(PointViewModel.X)].Value = value.X;
            points[index].Properties[nameof(PointViewModel.Y)].Value = value.Y;
        }

        /// <summary>
        /// Moves the selection's anchor points to a shared coordinate: the selection's
        /// left/right/top/bottom extent, or the middle between two opposite extents.
        /// Handles never move — a handle offset stays valid relative to its own moved anchor.
        /// Extents are computed before any point moves. One atomic undo step.
        /// </summary>
        public void AlignSelection(PointAlign mode)
        {
            PointAlign alignMode = mode;
            List<int> indices = PointSelection.Indices.Where(IsValidIndex).ToList();
            if (indices.Count < 2)
                return;

            // Sentinels, so the first point sets every extent.
            double left = double.MaxValue, right = double.MinValue, top = double.MaxValue, bottom = double.MinValue;
            foreach (int i in indices)
            {
                Point pt = GetPointCoords(i);
                if (pt.X < left) left = pt.X;
                if (pt.X > right) right = pt.X;
                if (pt.Y < top) top = pt.Y;
                if (pt.Y > bottom) bottom = pt.Y;
            }

            double centerX = (left + right) / 2.0;
            double centerY = (top + bottom) / 2.0;

            RunAtomic(() =>
            {
                foreach (int i in indices)
                {
                    Point pt = GetPointCoords(i);
                    switch (alignMode)
                    {
                        case PointAlign.Left: pt.X = left; break;
                        case PointAlign.Right: pt.X = right; break;
                        case PointAlign.CenterHorizontal: pt.X = centerX; break;
                        case PointAlign.Top: pt.Y = top; break;
                        case PointAlign.Bottom: pt.Y = bottom; break;
                        case PointAlign.CenterVertical: pt.Y = centerY; break;
                    }
                    SetPointCoords(i, pt);
                }
            });
        }

        /// <summary>
        /// Removes every selected point. Needs >= 2 points remaining so
        /// the layer always renders a path. One atomic undo step.
        /// </summary>
        public void DeleteSelectedPoints()
        {
            if (points == null || PointSelection.Count == 0)
                return;

            // Descending so earlier removals don't shift the indices still to be removed.
            List<int> toRemove = PointSelection.Indices.Where(IsValidIndex).OrderByDescending(i => i).ToList();
            // If fewer than two points would remain, nothing is deleted at all; there is no
            // partial delete.
            if (points.Count - toRemove.Count < 2)
                return;

            RunAtomic(() =>
            {
                foreach (int i in toRemove)
                    points.RemoveAt(i);
            });
            // Selected indices no longer match after removal.
            ClearSelection();
        }

        /// <summary>
        /// Grabs a handle (or the whole shape) and opens one atomic undo context
        /// that stays open until <see cref="EndDrag"/>.
        /// </summary>
        /// <remarks>
        /// When a point drag grabs a point that is part of a multi-point selection, the gesture
        /// moves every selected point together rather than the grabbed one alone.
        /// </remarks>
        public void BeginDrag(ShapeHandleKind kind, int pointIndex, Point modelPoint)
        {
            if (points == null || kind == ShapeHandleKind.None)
                return;

            // A WholeShape drag ignores pointIndex.
            if (kind != ShapeHandleKind.WholeShape && (pointIndex < 0 || pointIndex >= points.Count))
                return;

            handleKind = kind;
            activeIndex = pointIndex;
            dragStart = modelPoint;
            // The operation opened here stays open across every DragTo frame until EndDrag, so a
            // whole drag is one undo step.
            BreakUndoCoalescing();

            if (kind == ShapeHandleKind.WholeShape)
            {
                // Whole-shape drag touches every point, not just the selection — deltas from
                // an absolute base keep the full body moving as one rigid unit.
                dragPoints = CollectDragPoints();
                // Bases are captured in dragPoints order; DragTo pairs the two lists by index.
                dragBasePoints = new List<Point>(dragPoints.Count);
                foreach (PointViewModel p in dragPoints)
                {
                    dragBasePoints.Add(
                        new Point((double)p.Properties[nameof(PointViewModel.X)].Value,
                            (double)p.Properties[nameof(PointViewModel.Y)].Value));
                }

                return;
            }

            PointViewModel dragged = points[pointIndex];
            Point basePoint;
            switch (kind)
            {
                case ShapeHandleKind.InHandle:
                    basePoint = new Point((double)dragged.Properties[nameof(PointViewModel.InX)].Value,
                        (double)dragged.Properties[nameof(PointViewModel.InY)].Value);
                    break;
                case ShapeHandleKind.OutHandle:
                    basePoint = new Point((double)dragged.Properties[nameof(PointViewModel.OutX)].Value,
                        (double)dragged.Properties[nameof(PointViewModel.OutY)].Value);
                    break;
                default:
                    basePoint = new Point((double)dragged.Properties[nameof(PointViewModel.X)].Value,
                        (double)dragged.Properties[nameof(PointViewModel.Y)].Value);
                    break;
            }
            dragBasePoint = basePoint;

            // A multi-point move happens only when the grabbed point is already part of a
            // multi-selection. Grabbing any other point moves that point alone.
            isMultiSelectMoveGesture = kind == ShapeHandleKind.Point && PointSelection.Count > 1 && PointSelection.Contains(pointIndex);
            if (isMultiSelectMoveGesture)
            {
                multiSelectDragBase = new List<(int, Point)>(PointSelection.Count);
                foreach (int index in PointSelection.Indices)
                {
                    // Stale indices are dropped here, so DragTo can index every captured entry
                    // directly.
                    if (!IsValidIndex(index))
                        continue;

                    PointViewModel p = points[index];
                    multiSelectDragBase.Add((index, new Point((double)p.Properties[nameof(PointViewModel.X)].Value,
                        (double)p.Properties[nameof(PointViewModel.Y)].Value)));
                }
            }
        }

        /// <summary>
        /// Grabs a bounding-box handle for a resize or rotate gesture: captures every affected
        /// point's geometry, the bounds, the layer and subpath rotations, and opens one atomic
        /// undo context that stays open until <see cref="EndDrag"/>.
        /// </summary>
        public void BeginBoxDrag(ManipulatorHandle handle, Point modelPoint)
        {
            if (points == null || points.Count == 0 || handle == ManipulatorHandle.None)
                return;

            boxDragHandle = handle;
            dragPoints = CollectDragPoints();
            boxDragBase = new List<DragSnapshot>(dragPoints.Count);
            foreach (PointViewModel p in dragPoints)
                boxDragBase.Add(SnapshotPoint(p));

            ComputeBoxBounds(out boxFixedLeft, out boxFixedTop, out double right, out double bottom);
            boxOldW = right - boxFixedLeft;
            boxOldH = bottom - boxFixedTop;
            boxCenter = new Point(boxFixedLeft + boxOldW * 0.5, boxFixedTop + boxOldH * 0.5);

            boxStartRotation = GetLayerRotation();
            boxStartSubpathRotation = CurrentSubpathRotation();

            BreakUndoCoalescing();
        }

        /// <summary>Applies a resize handle for the pointer's current position; rotation goes through <see cref="RotateBoxBy"/>.</summary>
        private void DragBoundingBox(Point modelPoint)
        {
            if (boxDragHandle != ManipulatorHandle.Rotation)
                DragResize(modelPoint);
        }

        /// <summary>
        /// Resizes the captured points by scaling them (anchors and handle offsets) about the
        /// edge opposite the dragged one. With Ctrl held the scale is about the box center;
        /// with Shift held the aspect ratio is kept.
        /// </summary>
        private void DragResize(Point modelPoint)
        {
            // Only the pointer position is snapped; the scale factors follow from it.
            Point target = SnapPoint(modelPoint);
            bool movingLeft = boxDragHandle == ManipulatorHandle.Left
                || boxDragHandle == ManipulatorHandle.TopLeft
                || boxDragHandle == ManipulatorHandle.BottomLeft;
            bool movingRight = boxDragHandle == ManipulatorHandle.Right
                || boxDragHandle == ManipulatorHandle.TopRight
                || boxDragHandle == ManipulatorHandle.BottomRight;
            bool movingTop = boxDragHandle == ManipulatorHandle.Top
                || boxDragHandle == ManipulatorHandle.TopLeft
                || boxDragHandle == ManipulatorHandle.TopRight;
            bool movingBottom = boxDragHandle == ManipulatorHandle.Bottom
                || boxDragHandle == ManipulatorHandle.BottomLeft
                || boxDragHandle == ManipulatorHandle.BottomRight;
            bool horizontal = movingLeft | movingRight;
            bool vertical = movingTop | movingBottom;
            // Modifiers are read on every frame, so pressing or releasing Ctrl or Shift mid-drag
            // switches mode at once. Because each frame starts from the snapshot, switching back
            // restores the earlier result.
            bool fromCenter = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool keepAspect = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            double fixedRight = boxFixedLeft + boxOldW;
            double anchorBottom = boxFixedTop + boxOldH;
            double centerX = boxCenter.X;
            double centerY = boxCenter.Y;

            // An axis that isn't dragged keeps factor 1, so its pivot has no effect unless the
            // Shift handling below changes that factor.
            double pivotX = fromCenter ? centerX : boxFixedLeft;
            double sx = 1.0;
            // A zero-width box, such as vertically aligned points, can't be scaled horizontally.
            // sx stays 1 instead of dividing by zero.
            if (horizontal && boxOldW > 1e-6)
            {
                if (fromCenter)
                {
                    double edge = movingRight ? fixedRight : boxFixedLeft;
                    pivotX = centerX;
                    // Center mode divides the pointer's distance from the center by the dragged
                    // edge's distance from it. Example: center X 60, right edge 110, pointer at 85
                    // gives sx = 25 / 50 = 0.5.
                    sx = (target.X - centerX) / (edge - centerX);
                }
                else if (movingRight)
                {
                    pivotX = boxFixedLeft;
                    // Example: left 10, width 100, pointer at 160 gives sx = 150 / 100 = 1.5 about
                    // x = 10. Dragging past the pivot gives a negative factor, which mirrors the
                    // points.
                    sx = (target.X - boxFixedLeft) / boxOldW;
                }
                else
                {
                    pivotX = fixedRight;
                    // Left-side handles pivot on the fixed right edge. Right 110, width 100,
                    // pointer at 0 gives sx = 110 / 100 = 1.1.
                    sx = (fixedRight - target.X) / boxOldW;
                }
            }

            double pivotY = fromCenter ? centerY : boxFixedTop;
            double sy = 1.0;
            // A zero-height box keeps sy at 1 for the same reason.
            if (vertical && boxOldH > 1e-6)
            {
                if (fromCenter)
                {
                    double edge = movingBottom ? anchorBottom : boxFixedTop;
                    pivotY = centerY;
                    sy = (target.Y - centerY) / (edge - centerY);
                }
                else if (movingBottom)
                {
                    pivotY = boxFixedTop;
                    sy = (target.Y - boxFixedTop) / boxOldH;
                }
                else
                {
                    pivotY = anchorBottom;
                    sy = (anchorBottom - target.Y) / boxOldH;
                }
            }

            if (keepAspect)
            {
                if (horizontal && vertical)
                {
                    // Corner drag: both factors take the larger magnitude, keeping their signs.
                    double scale = Math.Max(Math.Abs(sx), Math.Abs(sy));
                    sx = sx < 0 ? -scale : scale;
                    sy = sy < 0 ? -scale : scale;
                }
                else if (horizontal)
                {
                    // An edge drag with Shift scales the other axis by the same magnitude about
                    // the box center, so the shape grows evenly across the undragged axis.
                    // Example: sx = -0.5 gives sy = 0.5.
                    sy = Math.Abs(sx);
                    pivotY = centerY;
                }
                else if (vertical)
                {
                    sx = Math.Abs(sy);
                    pivotX = centerX;
                }
            }

            List<PointViewModel> targets = dragPoints ?? new List<PointViewModel>(points);
            // Both lists were filled from the same dragPoints in the same order at BeginBoxDrag,
            // so index i is the same point in each.
            for (int i = 0; i < targets.Count && i < boxDragBase.Count; i++)
            {
                DragSnapshot s = boxDragBase[i];
                PointViewModel p = targets[i];
                // Anchors scale about the pivot. Handle offsets are relative to their own anchor,
                // so they scale without it. Every frame reads the snapshot, so factors apply to
                // the original geometry and never compound.
                p.Properties[nameof(PointViewModel.X)].Value = pivotX + (s.X - pivotX) * sx;
                p.Properties[nameof(PointViewModel.Y)].Value = pivotY + (s.Y - pivotY) * sy;
                p.Properties[nameof(PointViewModel.InX)].Value = s.InX * sx;
                p.Properties[nameof(PointViewModel.InY)].Value = s.InY * sy;
                p.Properties[nameof(PointViewModel.OutX)].Value = s.OutX * sx;
                p.Properties[nameof(PointViewModel.OutY)].Value = s.OutY * sy;
            }
        }

        /// <summary>
        /// Rotates the whole shape (or, in subpath focus mode, the active subpath) to the
        /// rotation captured at <see cref="BeginBoxDrag"/> plus a snapped delta.
        /// </summary>
        public void RotateBoxBy(double rawDeltaDegrees)
        {
            // The angle is always the captured start rotation plus a snapped delta, so frames
            // don't accumulate. Snapping applies to the delta, not the final angle. Example: start
            // 10°, increment 15°, raw delta 20° gives 25°.
            double delta = SnapRotation(rawDeltaDegrees);
            if (editWholeShape)
            {
                SetLayerRotation(boxStartRotation + delta);
                return;
            }

            SetSubpathRotation(boxStartSubpathRotation + delta);
        }

        private double CurrentSubpathRotation()
        {
            SubPathViewModel subPath = shapeLayer?.ActiveSubPath;
            if (subPath is null)
                return 0.0;

            return (double)subPath.Properties[nameof(SubPathViewModel.Rotation)].Value;
        }

        private void SetSubpathRotation(double degrees)
        {
            SubPathViewModel subPath = shapeLayer?.ActiveSubPath;
            if (subPath is not null)
                subPath.Properties[nameof(SubPathViewModel.Rotation)].Value = degrees;
        }

        /// <summary>
        /// In subpath focus mode, returns the active subpath's rotation and the center of its
        /// bounds; false in whole-shape mode or without points.
        /// </summary>
        public bool TryGetFocusedRotation(out double degrees, out Point center)
        {
            degrees = 0.0;
            center = default(Point);
            if (editWholeShape)
                return false;

            SubPathViewModel subPath = shapeLayer?.ActiveSubPath;
            if (subPath is null || points == null || points.Count == 0)
                return false;

            degrees = (double)subPath.Properties[nameof(SubPathViewModel.Rotation)].Value;
            ComputeBoxBounds(out double left, out double top, out double right, out double bottom);
            center = new Point((left + right) * 0.5, (top + bottom) * 0.5);
            return true;
        }

        private double GetLayerRotation()
        {
            if (Layer is not ShapeLayerViewModel layer)
                return 0.0;

            // The rotation is read from and written to the design value of the layer's Rotation
            // property.
            return (double)layer.Properties[nameof(ShapeLayer.Rotation)][ElementNames.DesignValue].Value;
        }

        private void SetLayerRotation(double degrees)
        {
            if (Layer is ShapeLayerViewModel layer)
                layer.Properties[nameof(ShapeLayer.Rotation)][ElementNames.DesignValue].Value = degrees;
        }

        /// <summary>
        /// The bounding frame of the geometry drags apply to (see <see cref="ComputeBoxBounds"/>),
        /// with a rotation of 0. False when there are no points.
        /// </summary>
        public bool TryGetModelFrame(out double left, out double top, out double width, out double height, out double rotation)
        {
            left = top = width = height = rotation = 0.0;
            if (points == null || points.Count == 0)
                return false;

            ComputeBoxBounds(out left, out top, out double right, out double bottom);
            width = right - left;
            height = bottom - top;
            // Always 0, because the bounds are axis-aligned in model space. In whole-shape mode
            // the subpath rotations are already folded into them.
            rotation = 0.0;
            return true;
        }

        /// <summary>
        /// Bounding box of the geometry every drag applies to (active subpath, or whole
        /// shape in whole-shape mode). Prefers the path geometry over raw points: a curved
        /// segment's rendered extent can exceed its anchor-point extent, so bounds from raw
        /// anchors would fall short of the curve bulge.
        /// </summary>
        private void ComputeBoxBounds(out double left, out double top, out double right, out double bottom)
        {
            // In whole-shape mode the bounds span every subpath, each with its own rotation,
            // not just the currently active one.
            if (editWholeShape && shapeLayer is not null && shapeLayer.SubPathCount > 0)
            {
                left = double.MaxValue;
                top = double.MaxValue;
                right = double.MinValue;
                bottom = double.MinValue;
                bool found = false;
                foreach (SubPathViewModel subPath in shapeLayer.SubPaths)
                {
                    if (subPath.Points.Count == 0)
                        continue;

                    bool closed = (bool)subPath.Properties[SubPathViewModel.ClosedPropertyName].Value;
                    Rect bounds = Rect.Empty;
                    if (subPath.Points.Count >= 2)
                    {
                        PathGeometry geometry = BuildGeometry(subPath.Points.ToList(), closed);
                        double rotation = (double)subPath.Properties[nameof(SubPathViewModel.Rotation)].Value;
                        // Rotation is about the center of the subpath's un-rotated bounds, the
                        // same pivot the hit-test geometry uses, so box and hit-testing agree.
                        // Near-zero angles skip the transform.
                        if (Math.Abs(rotation) > 1e-9)
                        {
                            Rect geometryBounds = geometry.Bounds;
                            if (!geometryBounds.IsEmpty)
                                geometry.Transform = new RotateTransform(rotation, geometryBounds.X + geometryBounds.Width * 0.5, geometryBounds.Y + geometryBounds.Height * 0.5);
                        }

                        bounds = geometry.Bounds;
                    }

                    // Union of an empty Rect with a point gives a zero-size rect at that point,
                    // then grows it. This covers subpaths with fewer than two points.
                    if (bounds.IsEmpty)
                    {
                        foreach (PointViewModel p in subPath.Points)
                        {
                            double px = (double)p.Properties[nameof(PointViewModel.X)].Value;
                            double py = (double)p.Properties[nameof(PointViewModel.Y)].Value;
                            bounds.Union(new Point(px, py));
                        }
                    }

                    if (bounds.IsEmpty)
                        continue;

                    if (bounds.Left < left) left = bounds.Left;
                    if (bounds.Top < top) top = bounds.Top;
                    if (bounds.Right > right) right = bounds.Right;
                    if (bounds.Bottom > bottom) bottom = bounds.Bottom;
                    found = true;
                }

                // If every subpath is empty, the bounds fall through to the active subpath below.
                if (found)
                    return;
            }

            // Fewer than two points can't form any segment — fall through to the point-only
            // bounds below rather than building a degenerate (but non-empty) figure-only geometry.
            if (points.Count >= 2)
            {
                // In subpath focus mode these bounds are un-rotated; TryGetFocusedRotation
                // supplies the rotation and center separately.
                Rect geometryBounds = BuildGeometry().Bounds;
                if (!geometryBounds.IsEmpty)
                {
                    left = geometryBounds.Left;
                    top = geometryBounds.Top;
                    right = geometryBounds.Right;
                    bottom = geometryBounds.Bottom;
                    return;
                }
            }

            // Sentinels, so the first point sets every extent. With no points they would stay
            // inverted, which is why every caller checks for points first.
            left = double.MaxValue;
            top = double.MaxValue;
            right = double.MinValue;
            bottom = double.MinValue;
            foreach (PointViewModel p in points)
            {
                double px = (double)p.Properties[nameof(PointViewModel.X)].Value;
                double py = (double)p.Properties[nameof(PointViewModel.Y)].Value;
                if (px < left) left = px;
                if (px > right) right = px;
                if (py < top) top = py;
                if (py > bottom) bottom = py;
            }
        }

        /// <summary>
        /// Builds the active subpath's un-rotated outline from its anchors plus control
        /// offsets; a closed subpath gets one extra segment back to the start, an open one
        /// just ends at the last anchor.
        /// </summary>
        private PathGeometry BuildGeometry()
        {
            return BuildGeometry(points.ToList(), CurrentSubpathClosed());
        }

        private bool CurrentSubpathClosed()
        {
            return shapeLayer?.ActiveSubPath is not null
                   && (bool)shapeLayer.ActiveSubPath.Properties[SubPathViewModel.ClosedPropertyName].Value;
        }

        /// <summary>Builds the un-rotated outline geometry for an arbitrary anchor list and closed flag.</summary>
        private static PathGeometry BuildGeometry(List<PointViewModel> anchors, bool closed)
        {
            PathFigure figure = new PathFigure { IsClosed = false };
            for (int i = 0; i < anchors.Count; i++)
            {
                PointViewModel p = anchors[i];
                Point anchor = new Point((double)p.Properties[nameof(PointViewModel.X)].Value,
                    (double)p.Properties[nameof(PointViewModel.Y)].Value);

                if (i == 0)
                {
                    figure.StartPoint = anchor;
                    continue;
                }

                PointViewModel prev = anchors[i - 1];
                // Each segment's controls are the previous anchor's out-handle and this anchor's
                // in-handle, both stored as offsets from their anchors.
                Point prevOut = new Point(
                    (double)prev.Properties[nameof(PointViewModel.X)].Value + (double)prev.Properties[nameof(PointViewModel.OutX)].Value,
                    (double)prev.Properties[nameof(PointViewModel.Y)].Value + (double)prev.Properties[nameof(PointViewModel.OutY)].Value);
                Point curIn = new Point(anchor.X + (double)p.Properties[nameof(PointViewModel.InX)].Value,
                    anchor.Y + (double)p.Properties[nameof(PointViewModel.InY)].Value);
                figure.Segments.Add(new BezierSegment(prevOut, curIn, anchor, true));
            }

            // A closing segment needs three or more anchors; a closed two-point subpath is drawn
            // as its single segment.
            if (closed && anchors.Count > 2)
            {
                PointViewModel last = anchors[anchors.Count - 1];
                PointViewModel first = anchors[0];
                Point lastOut = new Point(
                    (double)last.Properties[nameof(PointViewModel.X)].Value + (double)last.Properties[nameof(PointViewModel.OutX)].Value,
                    (double)last.Properties[nameof(PointViewModel.Y)].Value + (double)last.Properties[nameof(PointViewModel.OutY)].Value);
                Point firstIn = new Point(
                    (double)first.Properties[nameof(PointViewModel.X)].Value + (double)first.Properties[nameof(PointViewModel.InX)].Value,
                    (double)first.Properties[nameof(PointViewModel.Y)].Value + (double)first.Properties[nameof(PointViewModel.InY)].Value);
                figure.Segments.Add(new BezierSegment(lastOut, firstIn, figure.StartPoint, true));
                // IsClosed is set only together with the curved closing segment. That segment ends
                // exactly at StartPoint, so the implicit closing line has zero length.
                figure.IsClosed = true;
            }

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>Hit-tests subpaths, preferring small filled areas over large holes. Returns -1 on miss.</summary>
        public int HitTestSubPath(Point modelPoint)
        {
            // This local is the model layer and shadows the shapeLayer field.
            if (Layer?.Model is not ShapeLayer shapeLayer)
                return -1;

            int hit = -1;
            double smallestArea = double.MaxValue;
            for (int i = 0; i < shapeLayer.SubPaths.Count; i++)
            {
                PathGeometry geometry = BuildGeometry(shapeLayer.SubPaths[i]);
                if (geometry is null)
                    continue;

                if (geometry.FillContains(modelPoint))
                {
                    // Among subpaths whose fill contains the point, the smallest bounding-box area
                    // wins. A subpath nested inside another is therefore picked over the one
                    // enclosing it.
                    double area = geometry.Bounds.Width * geometry.Bounds.Height;
                    if (area < smallestArea)
                    {
                        smallestArea = area;
                        hit = i;
                    }
                }
            }

            if (hit >= 0)
                return hit;

            // Reached only when no fill contains the point. The stroke test uses the 10-wide pen,
            // roughly 5 model units either side of an outline, and the first match in order wins.
            for (int i = 0; i < shapeLayer.SubPaths.Count; i++)
            {
                PathGeometry geometry = BuildGeometry(shapeLayer.SubPaths[i]);
                if (geometry is not null && geometry.StrokeContains(hitTestPen, modelPoint))
                    return i;
            }

            return -1;
        }

        public void SetActiveSubPath(int index)
        {
            if (shapeLayer is not null)
                shapeLayer.ActiveSubPathIndex = index;
        }

        /// <summary>Builds a closed, rotated outline geometry for a model subpath, for hit-testing; null below two points.</summary>
        private static PathGeometry BuildGeometry(ShapeSubPath subPath)
        {
            System.Collections.ObjectModel.ObservableCollection<ShapePoint> anchors = subPath.Points;
            if (anchors.Count < 2)
                return null;

            // The hit-test outline is always closed, whatever the subpath's closed flag, so an
            // open subpath can also be hit inside its fill.
            PathFigure figure = new PathFigure { IsClosed = true, StartPoint = new Point(anchors[0].X, anchors[0].Y) };
            for (int i = 1; i < anchors.Count; i++)
            {
                ShapePoint prev = anchors[i - 1];
                ShapePoint current = anchors[i];
                figure.Segments.Add(new BezierSegment(
                    new Point(prev.X + prev.OutX, prev.Y + prev.OutY),
                    new Point(current.X + current.InX, current.Y + current.InY),
                    new Point(current.X, current.Y),
                    true));
            }

            ShapePoint last = anchors[anchors.Count - 1];
            ShapePoint first = anchors[0];
            figure.Segments.Add(new BezierSegment(
                new Point(last.X + last.OutX, last.Y + last.OutY),
                new Point(first.X + first.InX, first.Y + first.InY),
                figure.StartPoint,
                true));

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);

            // The same pivot rule as the bounding box: rotation about the un-rotated bounds
            // center.
            if (Math.Abs(subPath.Rotation) > 1e-9)
            {
                Rect bounds = geometry.Bounds;
                if (!bounds.IsEmpty)
                    geometry.Transform = new RotateTransform(subPath.Rotation, bounds.X + bounds.Width * 0.5, bounds.Y + bounds.Height * 0.5);
            }

            return geometry;
        }

        private static DragSnapshot SnapshotPoint(PointViewModel p)
        {
            return new DragSnapshot
            {
                X = (double)p.Properties[nameof(PointViewModel.X)].Value,
                Y = (double)p.Properties[nameof(PointViewModel.Y)].Value,
                InX = (double)p.Properties[nameof(PointViewModel.InX)].Value,
                InY = (double)p.Properties[nameof(PointViewModel.InY)].Value,
                OutX = (double)p.Properties[nameof(PointViewModel.OutX)].Value,
                OutY = (double)p.Properties[nameof(PointViewModel.OutY)].Value
            };
        }

        private static double SnapRotation(double degrees)
        {
            double increment = Globals.Instance.Settings.Model.RotationSnap;
            // An increment of zero or below turns snapping off.
            if (increment <= 0)
                return degrees;

            // Math.Round rounds halves to even here. With increment 15, a raw 7.5° gives 0° and
            // 22.5° gives 30°.
            return Math.Round(degrees / increment) * increment;
        }

        /// <summary>
        /// Applies the current gesture for the pointer at <paramref name="modelPoint"/>. A
        /// bounding-box gesture is routed into <see cref="DragBoundingBox"/>. Point, handle and
        /// whole-shape drags are computed from the values captured when the gesture began
        /// rather than the live ones, so frames never compound.
        /// </summary>
        public void DragTo(Point modelPoint)
        {
            if (points == null)
                return;

            if (boxDragHandle != ManipulatorHandle.None)
            {
                DragBoundingBox(modelPoint);
                return;
            }

            if (handleKind == ShapeHandleKind.None)
                return;

            Vector delta = modelPoint - dragStart;

            switch (handleKind)
            {
                case ShapeHandleKind.Point:
                    PointViewModel pt = points[activeIndex];
                    // Only the grabbed point's new position is snapped. In a multi-point move, the
                    // offset from its base to that snapped position is applied to every selected
                    // point. The grabbed point lands on the snap and the others keep their spacing
                    // to it.
                    Point snapped = SnapPoint(new Point(dragBasePoint.X + delta.X, dragBasePoint.Y + delta.Y));
                    if (isMultiSelectMoveGesture && multiSelectDragBase != null)
                    {
                        double tx = snapped.X - dragBasePoint.X;
                        double ty = snapped.Y - dragBasePoint.Y;
                        foreach ((int index, Point basePoint) in multiSelectDragBase)
                        {
                            PointViewModel p = points[index];
                            p.Properties[nameof(PointViewModel.X)].Value = basePoint.X + tx;
                            p.Properties[nameof(PointViewModel.Y)].Value = basePoint.Y + ty;
                        }
                    }
                    else
                    {
                        pt.Properties[nameof(PointViewModel.X)].Value = snapped.X;
                        pt.Properties[nameof(PointViewModel.Y)].Value = snapped.Y;
                    }

                    break;
                case ShapeHandleKind.InHandle:
                    PointViewModel dIn = points[activeIndex];
                    // The pointer delta is added to the handle offset captured at BeginDrag. The
                    // anchor doesn't move, so the handle end follows the pointer one-to-one.
                    // Handle positions are not snapped.
                    double newInX = dragBasePoint.X + delta.X;
                    double newInY = dragBasePoint.Y + delta.Y;
                    dIn.Properties[nameof(PointViewModel.InX)].Value = newInX;
                    dIn.Properties[nameof(PointViewModel.InY)].Value = newInY;
                    if (IsSmooth(dIn))
                    {
                        // A smooth point's opposite handle is the exact negation, so the pair
                        // stays collinear and equal in length.
                        dIn.Properties[nameof(PointViewModel.OutX)].Value = -newInX;
                        dIn.Properties[nameof(PointViewModel.OutY)].Value = -newInY;
                    }

                    break;
                case ShapeHandleKind.OutHandle:
                    PointViewModel dOut = points[activeIndex];
                    double newOutX = dragBasePoint.X + delta.X;
                    double newOutY = dragBasePoint.Y + delta.Y;
                    dOut.Properties[nameof(PointViewModel.OutX)].Value = newOutX;
                    dOut.Properties[nameof(PointViewModel.OutY)].Value = newOutY;
                    if (IsSmooth(dOut))
                    {
                        dOut.Properties[nameof(PointViewModel.InX)].Value = -newOutX;
                        dOut.Properties[nameof(PointViewModel.InY)].Value = -newOutY;
                    }

                    break;
                case ShapeHandleKind.WholeShape:
                    if (dragPoints != null && dragBasePoints != null && dragBasePoints.Count == dragPoints.Count && dragPoints.Count != 0)
                    {
                        Point wsAnchor = dragBasePoints[0];
                        // Only the first point is snapped, and the same vector moves every point.
                        // This keeps the body rigid instead of snapping each point separately.
                        Vector wsDelta = SnapPoint(new Point(wsAnchor.X + delta.X, wsAnchor.Y + delta.Y)) - wsAnchor;
                        for (int i = 0; i < dragPoints.Count; i++)
                        {
                            PointViewModel p = dragPoints[i];
                            Point s = dragBasePoints[i];
                            p.Properties[nameof(PointViewModel.X)].Value = s.X + wsDelta.X;
                            p.Properties[nameof(PointViewModel.Y)].Value = s.Y + wsDelta.Y;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Inserts a new point at parameter <paramref name="t"/> (0..1) between points
        /// <paramref name="segmentIndex"/> and <paramref name="segmentIndex"/> + 1, wrapping around
        /// the closing segment on closed shapes. One atomic undo step.
        /// </summary>
        public void InsertPointOnSegment(int segmentIndex, double t)
        {
            if (points == null)
                return;

            int count = points.Count;
            if (count < 2 || segmentIndex < 0 || segmentIndex >= count)
                return;
            // The last segment exists only on a closed subpath.
            if (segmentIndex == count - 1 && !CurrentSubpathClosed())
                return;

            RunAtomic(() => SplitSegment(segmentIndex, t));
        }

        /// <summary>
        /// Inserts a point halfway along every segment whose both ends are selected, then
        /// selects the previously selected points plus the new ones. The points are tracked by
        /// reference in a <see cref="HashSet{T}"/>, since each insertion shifts later indices.
        /// One atomic undo step.
        /// </summary>
        public void SubdivideSelection()
        {
            if (points == null || PointSelection.Count < 2)
                return;

            int count = points.Count;
            bool wantClosed = CurrentSubpathClosed();
            List<int> segments = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // On a closed subpath the last point connects to point 0; on an open one it has no
                // following segment. A one-point closed subpath would pair with itself and is
                // skipped.
                int nextIndex = i < count - 1 ? i + 1 : (wantClosed ? 0 : -1);
                if (nextIndex < 0 || nextIndex == i)
                    continue;

                if (PointSelection.Contains(i) && PointSelection.Contains(nextIndex))
                    segments.Add(i);
            }

            if (segments.Count == 0)
                return;

            // Seeded with the selected point objects so the original selection survives the index
            // shifts.
            HashSet<PointViewModel> created = new HashSet<PointViewModel>();
            foreach (int i in PointSelection.Indices)
            {
                if (!IsValidIndex(i))
                    continue;

                created.Add(points[i]);
            }

            RunAtomic(() =>
            {
                // Inserting at i+1 never shifts a segment's own start index i — descending
                // lets segments[] be processed as-is without recomputing indices per pass.
                for (int s = segments.Count - 1; s >= 0; s--)
                {
                    int idx = SplitSegment(segments[s], 0.5);
                    created.Add(points[idx]);
                }
            });

            {
                // Indices are rebuilt only after every insertion is done.
                List<int> newSelection = new List<int>();
                for (int n = 0; n < points.Count; n++)
                {
                    if (created.Contains(points[n]))
                        newSelection.Add(n);
                }

                SetSelection(newSelection);
            }
        }

        private static Point Lerp(Point a, Point b, double t) => new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

        /// <summary>
        /// Splits segment <paramref name="segmentIndex"/> at <paramref name="t"/> with de Casteljau's
        /// algorithm, so the inserted point lies exactly on the existing curve and the two
        /// neighboring handles are reshaped to keep it. Returns the new point's index.
        /// </summary>
        private int SplitSegment(int segmentIndex, double t)
        {
            int count = points.Count;

            PointViewModel a = points[segmentIndex];
            // The modulo wraps the closing segment back to point 0.
            PointViewModel b = points[(segmentIndex + 1) % count];

            Point posA = new Point((double)a.Properties[nameof(PointViewModel.X)].Value,
                (double)a.Properties[nameof(PointViewModel.Y)].Value);
            Point posB = new Point((double)b.Properties[nameof(PointViewModel.X)].Value,
                (double)b.Properties[nameof(PointViewModel.Y)].Value);
            Point handleOut = new Point(posA.X + (double)a.Properties[nameof(PointViewModel.OutX)].Value,
                posA.Y + (double)a.Properties[nameof(PointViewModel.OutY)].Value);
            Point handleIn = new Point(posB.X + (double)b.Properties[nameof(PointViewModel.InX)].Value,
                posB.Y + (double)b.Properties[nameof(PointViewModel.InY)].Value);

            // Example at t = 0.5: A at (0,0) with out-offset (10,0), B at (30,0) with in-offset
            // (-10,0). This gives m01 (5,0), m012 (10,0), mid (15,0), m123 (20,0), m23 (25,0). The
            // new point gets in (-5,0) and out (5,0), and the handles of A and B shrink to (5,0)
            // and (-5,0).
            Point m01 = Lerp(posA, handleOut, t);
            Point m12 = Lerp(handleOut, handleIn, t);
            Point m23 = Lerp(handleIn, posB, t);
            Point m012 = Lerp(m01, m12, t);
            Point m123 = Lerp(m12, m23, t);
            Point mid = Lerp(m012, m123, t);

            ShapePoint inserted = new ShapePoint
            {
                X = mid.X,
                Y = mid.Y,
                InX = m012.X - mid.X,
                InY = m012.Y - mid.Y,
                OutX = m123.X - mid.X,
                OutY = m123.Y - mid.Y
            };

            // A's out-handle and B's in-handle shrink to the outer de Casteljau points so the two
            // halves trace the original curve.
            a.Properties[nameof(PointViewModel.OutX)].Value = m01.X - posA.X;
            a.Properties[nameof(PointViewModel.OutY)].Value = m01.Y - posA.Y;
            b.Properties[nameof(PointViewModel.InX)].Value = m23.X - posB.X;
            b.Properties[nameof(PointViewModel.InY)].Value = m23.Y - posB.Y;

            // For the closing segment this appends at the end, which is between the last and the
            // first point.
            points.Insert(segmentIndex + 1, inserted);
            return segmentIndex + 1;
        }

        public void EndDrag()
        {
            // IsDragging is derived from the fields reset below, so it must be read first.
            // Otherwise the atomic operation opened at gesture start would never be closed.
            bool wasGestureInProgress = IsDragging;

            handleKind = ShapeHandleKind.None;
            dragBasePoints = null;
            isMultiSelectMoveGesture = false;
            multiSelectDragBase = null;
            boxDragHandle = ManipulatorHandle.None;
            boxDragBase = null;
            dragPoints = null;

            // The atomic operation is ended only when a gesture was active, so an EndDrag without
            // a drag doesn't close an operation something else opened.
            if (wasGestureInProgress && Layout.UndoContext.InAtomicOperation)
            {
                Layout.UndoContext.EndAtomicOperation();
            }
        }

        private void BreakUndoCoalescing()
        {
            // Closing a still-open operation first makes each gesture its own undo entry rather
            // than merging into the previous one.
            if (Layout.UndoContext.InAtomicOperation)
            {
                Layout.UndoContext.EndAtomicOperation();
            }

            Layout.UndoContext.StartAtomicOperation();
        }

        // --- Sculpt tools -------------------------------------------------------
        private SculptSession EnsureSculptSession()
        {
            // The session is bound to the points collection current at creation. Subpath changes
            // reset it to null so the next push builds a new one.
            return sculptSession ??=
                new SculptSession(
                    points,
                    PlanSculptDrag,
                    BreakUndoCoalescing,
                    EndAtomicIfOpen,
                    null);
        }

        public void BeginPush(Point modelPoint)
        {
            // Relax does not use the sculpt session; it runs its own atomic operation, closed in
            // EndPush.
            if (sculptTool == SculptTool.Relax)
            {
                relaxing = true;
                lastRelaxTick = 0;
                BreakUndoCoalescing();
                return;
            }

            EnsureSculptSession().Begin(modelPoint);
        }

        public void PushTo(Point modelPoint, double radiusModel)
        {
            if (relaxing)
            {
                long now = Environment.TickCount64;
                // Relax steps are throttled to one per 33 ms of Environment.TickCount64, about 30
                // per second. The effect therefore depends on how long the brush is held, not on
                // how many mouse-move events arrive. BeginPush resets lastRelaxTick to 0, so the
                // first PushTo always applies a step.
                if (now - lastRelaxTick < 33)
                    return;

                lastRelaxTick = now;
                ApplyRelaxStep(modelPoint, radiusModel);
                return;
            }

            sculptSession?.PushTo(modelPoint, radiusModel);
        }

        private void ApplyRelaxStep(Point eraser, double radiusModel)
        {
            // A near-zero radius would blow up the distance ratio, so no step is applied.
            if (points == null || radiusModel <= 1e-6)
                return;

            int count = points.Count;
            bool closed = CurrentSubpathClosed();
            // Every position is copied before any point moves. Each point's neighbors are then
            // read as they were at the start of the step. Reading live values would feed an
            // already relaxed neighbor into the next point and make the result depend on index
            // order.
            Point[] original = new Point[count];
            for (int i = 0; i < count; i++)
                original[i] = GetPointCoords(i);

            for (int i = 0; i < count; i++)
            {
                int p1 = i > 0 ? i - 1 : (closed ? count - 1 : -1);
                int n = i < count - 1 ? i + 1 : (closed ? 0 : -1);
                // Endpoints of an open subpath lack a neighbor on one side, so they are never
                // relaxed. A one-point closed subpath is its own neighbor and is skipped as well.
                if (p1 < 0 || n < 0 || p1 == i || n == i)
                    continue;

                // Distance is divided by the brush radius, so 0 is at the brush center and 1 at
                // its rim. A falloff of zero or below leaves the point alone.
                double fall = SculptMath.Falloff((original[i] - eraser).Length / radiusModel);
                if (fall <= 0)
                    continue;

                PointViewModel point = points[i];
                // The target handle runs parallel to the previous→next chord and is a sixth of its
                // length; the in-handle gets the mirror. Example: neighbors at (0,0) and (60,0)
                // give a target out-handle of (10,0) and in-handle of (-10,0).
                double midX = (original[n].X - original[p1].X) / 6.0;
                double midY = (original[n].Y - original[p1].Y) / 6.0;
                // Each step blends the handles only 8% of the falloff toward that target, so
                // holding the brush converges gradually.
                double h = fall * 0.08;
                SculptRelax.Blend(point, nameof(PointViewModel.OutX), midX, h);
                SculptRelax.Blend(point, nameof(PointViewModel.OutY), midY, h);
                SculptRelax.Blend(point, nameof(PointViewModel.InX), -midX, h);
                SculptRelax.Blend(point, nameof(PointViewModel.InY), -midY, h);
                // The in and out targets are exact mirrors, so the point is marked smooth to match
                // them.
                point.Properties[nameof(PointViewModel.Smooth)].Value = true;

                // The anchor is pulled by 2% of the falloff toward its neighbors' midpoint.
                // Example: an anchor at (30,10) between (0,0) and (60,0) with falloff 1 moves to
                // (30,9.8).
                double m = fall * 0.02;
                point.Properties[nameof(PointViewModel.X)].Value = original[i].X + (((original[p1].X + original[n].X) / 2.0) - original[i].X) * m;
                point.Properties[nameof(PointViewModel.Y)].Value = original[i].Y + (((original[p1].Y + original[n].Y) / 2.0) - original[i].Y) * m;
            }
        }

        public void EndPush()
        {
            if (relaxing)
            {
                relaxing = false;
                if (Layout.UndoContext.InAtomicOperation)
                    Layout.UndoContext.EndAtomicOperation();

                return;
            }

            sculptSession?.End();
        }

        private List<SculptPointPlan> PlanSculptDrag(Point eraser)
        {
            int count = points.Count;
            bool closed = CurrentSubpathClosed();
            List<SculptPointPlan> plans = new List<SculptPointPlan>(count);
            for (int i = 0; i < count; i++)
            {
                PointViewModel point = points[i];
                Point anchor = new Point((double)point.Properties[nameof(PointViewModel.X)].Value,
                    (double)point.Properties[nameof(PointViewModel.Y)].Value);
                SculptPointPlan plan = new SculptPointPlan
                {
                    Anchor = anchor,
                    AnchorDist = (anchor - eraser).Length,
                    Handles = new List<SculptHandle>(2)
                };
                // An endpoint of an open subpath gets only the handle on the side that has a
                // segment.
                int prev = i > 0 ? i - 1 : (closed ? count - 1 : -1);
                int next = i < count - 1 ? i + 1 : (closed ? 0 : -1);
                if (prev >= 0 && prev != i)
                {
                    plan.Handles.Add(
                        MakeSculptHandle(i, nameof(PointViewModel.InX), nameof(PointViewModel.InY),
                            PolylineSideDist(prev, i, false, eraser)));
                }

                if (next >= 0 && next != i)
                {
                    plan.Handles.Add(
                        MakeSculptHandle(i, nameof(PointViewModel.OutX), nameof(PointViewModel.OutY),
                            PolylineSideDist(i, next, true, eraser)));
                }

                plans.Add(plan);
            }

            return plans;
        }

        private double GetProp(int i, string name) => (double)points[i].Properties[name].Value;

        private Point GetPointCoords(int i)
        {
            return new Point(GetProp(i, nameof(PointViewModel.X)), GetProp(i, nameof(PointViewModel.Y)));
        }

        private SculptHandle MakeSculptHandle(int i, string offsetXProp, string offsetYProp, double dist)
        {
            // Endpoint is absolute, the anchor plus the stored offset.
            return new SculptHandle
            {
                OffsetXProp = offsetXProp,
                OffsetYProp = offsetYProp,
                Endpoint =
                    new Point(GetProp(i, nameof(PointViewModel.X)) + GetProp(i, offsetXProp),
                        GetProp(i, nameof(PointViewModel.Y)) + GetProp(i, offsetYProp)),
                Dist = dist
            };
        }

        private double PolylineSideDist(int a, int b, bool toOut, Point eraser)
        {
            Point aa = GetPointCoords(a);
            Point bb = GetPointCoords(b);
            Point aEnd = new Point(aa.X + GetProp(a, nameof(PointViewModel.OutX)), aa.Y + GetProp(a, nameof(PointViewModel.OutY)));
            Point bEnd = new Point(bb.X + GetProp(b, nameof(PointViewModel.InX)), bb.Y + GetProp(b, nameof(PointViewModel.InY)));
            // Both callers sample the segment at the third nearest point i. The out-handle side
            // (segment i→next) uses 1/3, and the in-handle side (segment prev→i) uses 2/3.
            return SculptMath.SurfaceDist(aa, aEnd, bEnd, bb, toOut ? 1.0 / 3.0 : 2.0 / 3.0, eraser);
        }

        /// <summary>
        /// These base hooks do nothing here. Gestures come through BeginDrag, BeginBoxDrag, DragTo,
        /// EndDrag and the push methods.
        /// </summary>
        public override void LeftButtonDown(ManipulatorHandle controlPoint, Point point, Rect parentRect)
        {
        }

        public override void MouseMove(Point point, Rect parentRect)
        {
        }

        public override void LeftButtonUp(Point point, Rect parentRect)
        {
        }

        public override void Release()
        {
            // References to the layer's collections and drag captures are dropped before the base
            // release.
            points = null;
            dragBasePoints = null;
            boxDragBase = null;
            dragPoints = null;
            base.Release();
        }

        private int GetSelectablePointCount() => points?.Count ?? 0;

        /// <summary>
        /// Re-raised with this view model as the sender.
        /// </summary>
        private void OnSelectionCollectionChanged(object sender, EventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void EndAtomicIfOpen()
        {
            if (Layout.UndoContext.InAtomicOperation)
                Layout.UndoContext.EndAtomicOperation();
        }
    }
}
