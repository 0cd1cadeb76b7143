/*
 * Keeps a warp layer's grid of control points in step with its preset, its placement and hand
 * edits, and publishes the mesh in local coordinates for display. The constructor wraps the
 * model's points as view models and subscribes to each point's position and handle properties, to
 * the preset holder, and to the size and placement properties. Preset and placement changes
 * regenerate the points with undo paused and a flag set, so the resulting point events are not
 * taken as hand edits. Hand edits instead switch an active preset to Custom. Point and placement
 * changes end in ResolveControlPoints, which rebuilds ControlPoints and the warp bounds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class WarpLayerViewModel : GroupLayerViewModel
    {
        /// <summary>
        /// May be null; code that uses it either checks it first or is only subscribed when it is
        /// set.
        /// </summary>
        private readonly WarpPresetHolder presetHolder;
        /// <summary>
        /// These are the six properties whose changes regenerate and re-resolve the mesh: the two
        /// values that GetLayerWidth and GetLayerHeight read, and the four placement fractions that
        /// MeshSpace scales.
        /// </summary>
        private readonly Property[] meshParameterProperties;
        /// <summary>
        /// Set while generated points are written, so point events are not counted as hand edits
        /// and ApplyMeshParameters does not re-enter.
        /// </summary>
        private bool isApplyingMesh;
        /// <summary>
        /// Holds the type before the latest change, because PresetTypeChanged passes plain
        /// EventArgs with no old value; it is used to detect a switch away from None.
        /// </summary>
        private WarpPresetType lastPresetType;
        private WarpManipulatorViewModel pointsManipulator;
        private bool suspendWarp;
        private SyncedCollection<PointViewModel> pointViewModels;
        private List<WarpMeshPoint> controlPoints;
        /// <summary>
        /// Set while SetGridCells replaces the points, so ResolveControlPoints runs once at the end
        /// instead of once for each removed or added point.
        /// </summary>
        private bool isRebuildingGrid;
        private double warpBoundsLeft;
        private double warpBoundsTop;
        private double warpBoundsWidth;
        private double warpBoundsHeight;

        /// <summary>
        /// Upper limit on cells per axis, applied in ResampleToCells.
        /// </summary>
        public const int MaxGridCells = 16;

        public WarpLayerViewModel(WarpLayer layer, IUndoContext undoContext, ViewModelBase parent) : base(layer, undoContext, parent)
        {
            // Points mirrors the model's point list, with CreatePointViewModel wrapping each item;
            // existing points are hooked here and later ones in OnPointsCollectionChanged.
            Points = new SyncedCollection<PointViewModel>(layer.Points, UndoContext, CreatePointViewModel);
            foreach (PointViewModel point in Points)
            {
                HookPointChain(point);
            }
            Points.CollectionChanged += OnPointsCollectionChanged;
            PointsManipulator = new WarpManipulatorViewModel(this, ParentLayout);
            Properties[Cocktail.Core.Resources.ai].ValueChanged += OnRowsPropertyValueChanged;
            Properties[Cocktail.Core.Resources.ay].ValueChanged += OnColumnsPropertyValueChanged;
            presetHolder = layer.Preset;
            if (presetHolder != null)
            {
                lastPresetType = presetHolder.PresetType;
                presetHolder.PresetTypeChanged += OnPresetTypeChanged;
                presetHolder.ParametersChanged += OnPresetParametersChanged;
            }
            meshParameterProperties = new[]
            {
                Properties[Cocktail.Core.Resources._p][Cocktail.Core.Resources.bd],
                Properties[Cocktail.Core.Resources._q][Cocktail.Core.Resources.bd],
                Properties[Cocktail.Core.Resources.be],
                Properties[Cocktail.Core.Resources.bf],
                Properties[Cocktail.Core.Resources.bg],
                Properties[Cocktail.Core.Resources.bh]
            };
            foreach (Property control in meshParameterProperties)
            {
                control.ValueChanged += OnMeshParameterPropertyValueChanged;
            }
            // Called once with null arguments so the mesh and control points are computed before
            // any property changes.
            OnMeshParameterPropertyValueChanged(null, null);
        }

        /// <summary>
        /// The ten position and handle properties of a point, as read by ReadControlPackage;
        /// hooking all of them means an edit to any handle is noticed.
        /// </summary>
        private static readonly string[] PointPropertyNames =
        {
            Cocktail.Core.Resources._f,
            Cocktail.Core.Resources._g,
            Cocktail.Core.Resources._l,
            Cocktail.Core.Resources._k,
            Cocktail.Core.Resources._i,
            Cocktail.Core.Resources._h,
            Cocktail.Core.Resources._d,
            Cocktail.Core.Resources._c,
            Cocktail.Core.Resources._a,
            Cocktail.Core.Resources._b
        };

        private double GetLayerWidth()
        {
            return (double)Properties[Cocktail.Core.Resources._p][Cocktail.Core.Resources.bd].Value;
        }

        private double GetLayerHeight()
        {
            return (double)Properties[Cocktail.Core.Resources._q][Cocktail.Core.Resources.bd].Value;
        }

        /// <summary>
        /// Placement is stored as fractions of the layer size and scaled here; for example, layer
        /// width 400 with a left fraction of 0.25 gives a mesh left of 100.
        /// </summary>
        public WarpMeshSpace MeshSpace
        {
            get
            {
                double layerWidth = GetLayerWidth();
                double layerHeight = GetLayerHeight();
                return new WarpMeshSpace(
                    (double)Properties[Cocktail.Core.Resources.be].Value * layerWidth,
                    (double)Properties[Cocktail.Core.Resources.bf].Value * layerHeight,
                    (double)Properties[Cocktail.Core.Resources.bg].Value * layerWidth,
                    (double)Properties[Cocktail.Core.Resources.bh].Value * layerHeight);
            }
        }

        /// <summary>
        /// Inverse of MeshSpace: it divides the given placement by the layer size and does nothing
        /// when either size is at most 1e-9. Each of the four assignments raises its own change, so
        /// the mesh is regenerated and resolved after each one.
        /// </summary>
        public void SetMeshPlacement(double left, double top, double width, double height)
        {
            double layerWidth = GetLayerWidth();
            double layerHeight = GetLayerHeight();
            if (layerWidth <= 1e-9 || layerHeight <= 1e-9) return;

            Properties[Cocktail.Core.Resources.be].Value = left / layerWidth;
            Properties[Cocktail.Core.Resources.bf].Value = top / layerHeight;
            Properties[Cocktail.Core.Resources.bg].Value = width / layerWidth;
            Properties[Cocktail.Core.Resources.bh].Value = height / layerHeight;
        }

        private void OnMeshParameterPropertyValueChanged(object sender, ValueChangedEventArgs args)
        {
            ApplyMeshParameters();
            ResolveControlPoints();
        }

        public WarpPresetHolder Preset => presetHolder;

        private void OnPresetParametersChanged(object sender, EventArgs args)
        {
            ApplyMeshParameters();
        }

        private void OnPresetTypeChanged(object sender, EventArgs args)
        {
            WarpPresetType previous = lastPresetType;
            lastPresetType = presetHolder.PresetType;
            // Only a switch from None to a real preset, outside undo or redo, captures the current
            // hand-made points. The non-empty half of the action pair writes them back, so that
            // mesh can be recovered after the preset overwrites it.
            if (previous == WarpPresetType.None && presetHolder.PresetType != WarpPresetType.None && UndoContext != null && !UndoContext.IsUndoingOrRedoing)
            {
                ControlPointSnapshot[] snapshots = CaptureSnapshots();
                UndoContext.Execute(new UndoableActionPair(
                    () => { },
                    () => ApplyPresetConversion(snapshots)));
            }
            // Runs on every type change; ApplyMeshParameters itself returns when the holder has no
            // current preset.
            ApplyMeshParameters();
        }

        private ControlPointSnapshot[] CaptureSnapshots()
        {
            List<ControlPointSnapshot> snapshots = new List<ControlPointSnapshot>();
            foreach (PointViewModel point in Points)
            {
                PropertyCollection properties = point.Properties;
                snapshots.Add(new ControlPointSnapshot
                {
                    Point = ReadControlPackage(point),
                    Smooth = (bool)properties[Cocktail.Core.Resources.bb].Value,
                    SmoothV = (bool)properties[Cocktail.Core.Resources.bc].Value
                });
            }
            return snapshots.ToArray();
        }

        private static WarpMeshPoint ReadControlPackage(PointViewModel point)
        {
            PropertyCollection properties = point.Properties;
            return new WarpMeshPoint
            {
                X = (double)properties[Cocktail.Core.Resources._f].Value,
                Y = (double)properties[Cocktail.Core.Resources._g].Value,
                InX = (double)properties[Cocktail.Core.Resources._l].Value,
                InY = (double)properties[Cocktail.Core.Resources._k].Value,
                OutX = (double)properties[Cocktail.Core.Resources._i].Value,
                OutY = (double)properties[Cocktail.Core.Resources._h].Value,
                UpX = (double)properties[Cocktail.Core.Resources._d].Value,
                UpY = (double)properties[Cocktail.Core.Resources._c].Value,
                DownX = (double)properties[Cocktail.Core.Resources._a].Value,
                DownY = (double)properties[Cocktail.Core.Resources._b].Value
            };
        }

        /// <summary>
        /// Resizes the point list to the snapshot count, writes positions and handles, then
        /// reapplies both smooth flags by index, with undo paused and hand-edit detection off.
        /// </summary>
        private void ApplyPresetConversion(ControlPointSnapshot[] snapshots)
        {
            ApplyMeshWithoutPresetReset(() =>
            {
                SetPointCount(snapshots.Length);
                WarpPresetMesh.WriteTo(Array.ConvertAll(snapshots, s => s.Point), Points);
                int i = 0;
                foreach (PointViewModel point in Points)
                {
                    point.Properties[Cocktail.Core.Resources.bb].Value = snapshots[i].Smooth;
                    point.Properties[Cocktail.Core.Resources.bc].Value = snapshots[i].SmoothV;
                    i++;
                }
            });
        }

        /// <summary>
        /// The previous paused state is restored rather than simply cleared, and the finally block
        /// restores both it and isApplyingMesh even if apply throws.
        /// </summary>
        private void ApplyMeshWithoutPresetReset(Action apply)
        {
            isApplyingMesh = true;
            bool pausedBefore = UndoContext != null && UndoContext.IsPaused;
            if (UndoContext != null) UndoContext.IsPaused = true;
            try
            {
                apply();
            }
            finally
            {
                if (UndoContext != null) UndoContext.IsPaused = pausedBefore;
                isApplyingMesh = false;
            }
        }

        /// <summary>
        /// Regenerates the points from the current preset at WarpCols by WarpRows, using the
        /// absolute mesh size so a negative width or height still gives a positive area. It skips
        /// when there is no preset, when a mesh is already being applied, or when Normalize returns
        /// null.
        /// </summary>
        private void ApplyMeshParameters()
        {
            WarpPreset preset = presetHolder?.CurrentPreset;
            if (preset == null || isApplyingMesh) return;

            double width = System.Math.Abs(MeshSpace.Width);
            double height = System.Math.Abs(MeshSpace.Height);
            WarpMeshPoint[] mesh = WarpPresetMesh.Normalize(WarpPresetMesh.Generate(preset, WarpCols, WarpRows, width, height), width, height);
            if (mesh == null) return;

            ApplyMeshWithoutPresetReset(() =>
            {
                SetPointCount(mesh.Length);
                WarpPresetMesh.WriteTo(mesh, Points);
            });
        }

        /// <summary>
        /// Trims the model's point list from the end or appends blank WarpPoints; the changes go to
        /// the model list that Points was built over.
        /// </summary>
        private void SetPointCount(int required)
        {
            WarpLayer layer = (WarpLayer)Model;
            while (layer.Points.Count > required)
            {
                layer.Points.RemoveAt(layer.Points.Count - 1);
            }
            while (layer.Points.Count < required)
            {
                layer.Points.Add(new WarpPoint());
            }
        }

        /// <summary>
        /// A hand edit while a preset other than None is active marks the preset type as Custom;
        /// with no holder, or with None, nothing changes.
        /// </summary>
        private void HandleManualPointEdit()
        {
            if (presetHolder == null || presetHolder.PresetType == WarpPresetType.None) return;
            Properties[Cocktail.Core.Resources.ba][Cocktail.Core.Resources._t].Value = WarpPresetType.Custom;
        }

        public WarpManipulatorViewModel PointsManipulator { get { return pointsManipulator; } private set { pointsManipulator = value; } }

        public bool SuspendWarp
        {
            get
            {
                return suspendWarp;
            }
            set
            {
                if (suspendWarp != value)
                {
                    suspendWarp = value;
                    OnPropertyChanged(Cocktail.Core.Resources.bo);

                    // Setting the global selection to null and back to this layer raises two
                    // selection changes, so anything tied to the selected item sees it again with
                    // the new suspend state.
                    if (Globals.Instance.SelectedItem == this)
                    {
                        Globals.Instance.SelectedItem = null;
                        Globals.Instance.SelectedItem = this;
                    }
                }
            }
        }

        public SyncedCollection<PointViewModel> Points { get => pointViewModels; private set => pointViewModels = value; }

        /// <summary>
        /// The model's Rows and Columns count cells, and the grid has one more row and column of
        /// points than cells; for example, 3 cells give 4 point rows.
        /// </summary>
        public int WarpRows => ((WarpLayer)Model).Rows + 1;

        public int WarpCols => ((WarpLayer)Model).Columns + 1;

        public List<WarpMeshPoint> ControlPoints { get => controlPoints; private set { controlPoints = value; OnPropertyChanged(Cocktail.Core.Resources.bl); } }

        private void ResolveControlPoints()
        {
            // Skipped during grid rebuilds and while Points is still null.
            if (isRebuildingGrid || Points == null) return;
            var space = MeshSpace;
            System.Collections.Generic.List<WarpMeshPoint> resolved = new System.Collections.Generic.List<WarpMeshPoint>(Points.Count);
            foreach (PointViewModel pvm in Points)
            {
                WarpMeshPoint c = ReadControlPackage(pvm);
                Vector outgoingTip = new Vector(c.OutX, c.OutY);
                Vector incomingTip = new Vector(c.InX, c.InY);
                Vector downwardTip = new Vector(c.DownX, c.DownY);
                Vector upwardTip = new Vector(c.UpX, c.UpY);
                // Positions go through the Point overload of ToLocal and handle tips through the
                // Vector overload.
                Point position = space.ToLocal(new Point(c.X, c.Y));
                Vector outgoingLocal = space.ToLocal(outgoingTip);
                Vector incomingLocal = space.ToLocal(incomingTip);
                Vector upwardLocal = space.ToLocal(upwardTip);
                Vector downwardLocal = space.ToLocal(downwardTip);
                resolved.Add(new WarpMeshPoint
                {
                    X = position.X,
                    Y = position.Y,
                    InX = incomingLocal.X,
                    InY = incomingLocal.Y,
                    OutX = outgoingLocal.X,
                    OutY = outgoingLocal.Y,
                    UpX = upwardLocal.X,
                    UpY = upwardLocal.Y,
                    DownX = downwardLocal.X,
                    DownY = downwardLocal.Y
                });
            }
            ControlPoints = resolved;

            // An empty bounds result leaves the previous warp bounds in place.
            var bounds = WarpPresetMesh.Bounds(resolved, WarpRows, WarpCols);
            if (!bounds.IsEmpty)
            {
                WarpBoundsLeft = bounds.Left;
                WarpBoundsTop = bounds.Top;
                WarpBoundsWidth = bounds.Width;
                WarpBoundsHeight = bounds.Height;
            }
        }

        public double WarpBoundsLeft { get => warpBoundsLeft; private set { warpBoundsLeft = value; OnPropertyChanged(Cocktail.Core.Resources.bm); } }

        public double WarpBoundsTop { get => warpBoundsTop; private set { warpBoundsTop = value; OnPropertyChanged(Cocktail.Core.Resources.bn); } }

        public double WarpBoundsWidth { get => warpBoundsWidth; private set { warpBoundsWidth = value; OnPropertyChanged(Cocktail.Core.Resources.bk); } }

        public double WarpBoundsHeight { get => warpBoundsHeight; private set { warpBoundsHeight = value; OnPropertyChanged(Cocktail.Core.Resources.bj); } }

        public void ResetWarp()
        {
            int columns = WarpCols, rows = WarpRows;
            // Does nothing unless the grid has at least 2 by 2 points and the point count matches
            // that grid.
            if (columns < 2 || rows < 2 || Points.Count != (columns * rows)) return;

            WarpMeshPoint[] identity = WarpPresetMesh.Identity(columns, rows, out bool[] smoothH, out bool[] smoothV);
            // The placement reset, point writes and smooth flags sit between StartAtomicOperation
            // and EndAtomicOperation as one operation.
            UndoContext.StartAtomicOperation();
            SetMeshPlacement(0, 0, GetLayerWidth(), GetLayerHeight());
            WarpPresetMesh.WriteTo(identity, Points);
            int i = 0;
            foreach (PointViewModel point in Points)
            {
                point.Properties[Cocktail.Core.Resources.bb].Value = smoothH[i];
                point.Properties[Cocktail.Core.Resources.bc].Value = smoothV[i];
                i++;
            }
            UndoContext.EndAtomicOperation();
        }

        public int CellsX => ((WarpLayer)Model).Columns;

        public int CellsY => ((WarpLayer)Model).Rows;

        public void ResampleToCells(int cellsX, int cellsY)
        {
            // Clamps each axis to the range 1 through MaxGridCells (20 becomes 16 and 0 becomes
            // 1), and returns if the grid size is unchanged.
            cellsX = System.Math.Max(1, System.Math.Min(cellsX, MaxGridCells));
            cellsY = System.Math.Max(1, System.Math.Min(cellsY, MaxGridCells));
            if (cellsX == CellsX && cellsY == CellsY) return;

            // The current mesh and its dimensions are copied into locals that the sampling lambda
            // closes over.
            List<WarpMeshPoint> currentMesh = new List<WarpMeshPoint>(Points.Count);
            foreach (PointViewModel pvm in Points)
            {
                currentMesh.Add(ReadControlPackage(pvm));
            }
            int curRows = WarpRows, curCols = WarpCols;
            SetGridCells(cellsX, cellsY, (u, v) => WarpPresetMesh.SampleCoons(currentMesh, curRows, curCols, u, v));
        }

        /// <summary>
        /// Builds a (cellsX+1) by (cellsY+1) grid by sampling surface at u and v in [0, 1]. Each
        /// handle is a third of the central-difference tangent times one cell's parameter span,
        /// which is the cubic Bezier relation. Example: 4 cells across gives invX = 0.25, so the
        /// horizontal handle is the u tangent times 0.0833.
        /// </summary>
        public void SetGridCells(int cellsX, int cellsY, Func<double, double, Point> surface)
        {
            int columns = cellsX + 1;
            int rows = cellsY + 1;
            if (columns < 2 || rows < 2) return;

            double invX = 1.0 / (columns - 1);
            double invY = 1.0 / (rows - 1);
            List<WarpPoint> points = new List<WarpPoint>(columns * rows);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    double u = (double)c / (columns - 1), v = (double)r / (rows - 1);
                    Point p = surface(u, v);
                    const double eps = 0.001;
                    // With eps 0.001, border points make surface be evaluated slightly outside [0,
                    // 1].
                    Vector tu = (surface(u + eps, v) - surface(u - eps, v)) / (2 * eps);
                    Vector tv = (surface(u, v + eps) - surface(u, v - eps)) / (2 * eps);
                    Vector hx = tu * (invX / 3), hy = tv * (invY / 3);
                    // Handles that would point off the grid are zeroed, and a point is smooth in a
                    // direction only when it has neighbours on both sides.
                    bool hasLeft = c > 0, hasRight = c < columns - 1, hasUp = r > 0, hasDown = r < rows - 1;
                    points.Add(new WarpPoint
                    {
                        X = p.X, Y = p.Y,
                        OutX = hasRight ? hx.X : 0, OutY = hasRight ? hx.Y : 0,
                        InX = hasLeft ? -hx.X : 0, InY = hasLeft ? -hx.Y : 0,
                        DownX = hasDown ? hy.X : 0, DownY = hasDown ? hy.Y : 0,
                        UpX = hasUp ? -hy.X : 0, UpY = hasUp ? -hy.Y : 0,
                        SmoothHorizontal = hasLeft && hasRight,
                        SmoothVertical = hasUp && hasDown
                    });
                }
            }

            // The selection is cleared first because the currently selected points are about to be
            // removed.
            PointsManipulator?.ClearSelection();
            // isRebuildingGrid suppresses per-point resolves while the cell-count properties and
            // the points change inside one atomic operation; the control points are resolved once
            // afterwards.
            isRebuildingGrid = true;
            UndoContext.StartAtomicOperation();
            Properties[Cocktail.Core.Resources.ay].Value = cellsX;
            Properties[Cocktail.Core.Resources.ai].Value = cellsY;
            Points.Clear();
            foreach (WarpPoint point in points)
            {
                Points.Add(point);
            }
            UndoContext.EndAtomicOperation();
            isRebuildingGrid = false;
            ResolveControlPoints();
        }

        /// <summary>
        /// Subscribes to the ten point properties; each hook made here is undone by
        /// UnhookPointChain.
        /// </summary>
        private void HookPointChain(PointViewModel point)
        {
            foreach (string name in PointPropertyNames)
            {
                point.Properties[name].ValueChanged += OnPointPackagePropertyValueChanged;
            }
        }

        private void UnhookPointChain(PointViewModel point)
        {
            foreach (string name in PointPropertyNames)
            {
                point.Properties[name].ValueChanged -= OnPointPackagePropertyValueChanged;
            }
        }

        private void OnPointPackagePropertyValueChanged(object sender, ValueChangedEventArgs args)
        {
            // Changes made by mesh application or by undo and redo are not counted as hand edits,
            // but every change still re-resolves the control points.
            if (!isApplyingMesh && (UndoContext?.IsUndoingOrRedoing ?? false) != true)
            {
                HandleManualPointEdit();
            }
            ResolveControlPoints();
        }

        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Removed point view models are unhooked and added ones are hooked before resolving.
            if (args.OldItems != null)
            {
                foreach (object old in args.OldItems)
                {
                    if (old is PointViewModel point) UnhookPointChain(point);
                }
            }
            if (args.NewItems != null)
            {
                foreach (object added in args.NewItems)
                {
                    if (added is PointViewModel point) HookPointChain(point);
                }
            }
            ResolveControlPoints();
        }

        /// <summary>
        /// Detaches the collection, point, preset and mesh-parameter handlers and releases the
        /// manipulator before the base release.
        /// </summary>
        public override void Release()
        {
            Points.CollectionChanged -= OnPointsCollectionChanged;
            foreach (PointViewModel point in Points)
            {
                UnhookPointChain(point);
            }
            if (presetHolder != null)
            {
                presetHolder.PresetTypeChanged -= OnPresetTypeChanged;
                presetHolder.ParametersChanged -= OnPresetParametersChanged;
            }
            foreach (Property control in meshParameterProperties)
            {
                control.ValueChanged -= OnMeshParameterPropertyValueChanged;
            }
            PointsManipulator?.Release();
            base.Release();
        }

        /// <summary>
        /// Factory for the synced collection: each model item is cast to ShapePoint and given this
        /// layer's undo context.
        /// </summary>
        private PointViewModel CreatePointViewModel(object item)
        {
            return new PointViewModel((ShapePoint)item, UndoContext);
        }

        private void OnRowsPropertyValueChanged(object sender, ValueChangedEventArgs args)
        {
            OnPropertyChanged(Cocktail.Core.Resources.bq);
        }

        private void OnColumnsPropertyValueChanged(object sender, ValueChangedEventArgs args)
        {
            OnPropertyChanged(Cocktail.Core.Resources.br);
        }

        /// <summary>
        /// Holds one point's position and handles plus its two smooth flags, captured before a
        /// preset replaces the mesh.
        /// </summary>
        private struct ControlPointSnapshot
        {
            public WarpMeshPoint Point;
            public bool Smooth;
            public bool SmoothV;
        }
    }
}
