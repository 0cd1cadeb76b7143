/*
 * Edits the control-point grid of a mesh-warp layer, where each point has an anchor plus in/out
 * (horizontal) and up/down (vertical) handle offsets, stored row-major so index = row * Cols +
 * col. Values live on each PointViewModel in normalized form and pass through the layer's
 * WarpMeshSpace via GetLocal/SetLocal, so all editing math runs in local mesh coordinates.
 * Interactive gestures follow a Begin…, then DragTo or PushTo, then End… order: each Begin
 * restarts an undo atomic operation and the matching End closes it. One-shot commands wrap their
 * edits in RunAtomic instead. A lazily created PointSelection scopes most commands, and symmetry
 * copies an edited point onto its mirrored grid positions.
 */
using Velmetix.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Cocktail.ViewModel.LayoutEditor;

/// <summary>
/// Manipulator for vector mesh-warp layers. Drives dragging of the warp's
/// control points (anchors + Bezier handles) and exposes per-point commands
/// that the View sidebar can bind to.
/// </summary>
public class WarpManipulatorViewModel : ManipulatorViewModel, ISculptManipulator
{
  /// <summary>
  /// Shared reference to the warp layer's point collection. It is null when the layer is not a
  /// WarpLayerViewModel or after Release, and members that dereference it with ! rely on callers
  /// having checked first.
  /// </summary>
  private SyncedCollection<PointViewModel>? points;

  /// <summary>
  /// Only a WarpLayerViewModel wires up points, warpLayer and the change subscription. Any other
  /// layer leaves them null, so the guarded commands below return early.
  /// </summary>
  public WarpManipulatorViewModel(LayerViewModel layer, LayoutViewModel parentLayout) : base(layer, parentLayout)
  {
    if(layer is WarpLayerViewModel warpLayer)
    {
      points = warpLayer.Points;
      this.warpLayer = warpLayer;
      // The layer's event holds a reference to this instance until Release unsubscribes.
      warpLayer.PropertyChanged += OnWarpLayerPropertyChanged;
    }
  }

  /// <summary>
  /// Relays one specific layer property change as a change notification of one property of this
  /// manipulator, so bindings on the manipulator refresh. Every other layer property change is
  /// ignored.
  /// </summary>
  private void OnWarpLayerPropertyChanged(object? sender, PropertyChangedEventArgs e)
  {
    if(e.PropertyName == co.zv(1382850589))
    {
      OnPropertyChanged(co.zv(1382854995));
    }
  }

  public SyncedCollection<PointViewModel>? Points => points;

  /// <summary>
  /// Falls back to a unit space at (0,0) of size 1x1 when the layer is not a warp layer, so
  /// conversions still have a space to work with.
  /// </summary>
  private WarpMeshSpace GetMeshSpace()
  {
    if(Layer is not WarpLayerViewModel warpLayer)
    {
      return new WarpMeshSpace(0, 0, 1, 1);
    }
    return warpLayer.MeshSpace;
  }

  /// <summary>
  /// Looks up the stored normalized value by property name and converts it to local coordinates for
  /// that property. The unboxing cast requires the property to hold a double.
  /// </summary>
  private double GetLocal(PointViewModel point, string name)
  {
    return GetMeshSpace().ToLocal(name, (double) point.Properties[name].Value);
  }

  /// <summary>
  /// Inverse of GetLocal. When the mesh space reports it is not valid, the write is skipped
  /// silently, so every edit routed through here has no effect in that state.
  /// </summary>
  private void SetLocal(PointViewModel point, string name, double value)
  {
    WarpMeshSpace space = GetMeshSpace();
    if(space.IsValid)
    {
      point.Properties[name].Value = space.ToNormalized(name, value);
    }
  }

  /// <summary>
  /// Snapshot of all ten coordinates of one point in local space, filled from the property matching
  /// each member. The index is not range-checked here; GetBounds calls it only with indices from 0
  /// to Count - 1.
  /// </summary>
  public WarpMeshPoint LocalPoint(int index)
  {
    PointViewModel point = points![index];
    return new WarpMeshPoint
    {
      X = GetLocal(point, co.zv(1382831419)),
      Y = GetLocal(point, co.zv(1382831395)),
      InX = GetLocal(point, co.zv(1382855867)),
      InY = GetLocal(point, co.zv(1382855853)),
      OutX = GetLocal(point, co.zv(1382855767)),
      OutY = GetLocal(point, co.zv(1382855770)),
      UpX = GetLocal(point, co.zv(1382854840)),
      UpY = GetLocal(point, co.zv(1382854818)),
      DownX = GetLocal(point, co.zv(1382854740)),
      DownY = GetLocal(point, co.zv(1382854744))
    };
  }

  /// <summary>
  /// True while any gesture is active: a point or handle drag, a box resize or rotation, a body
  /// move, a sculpt stroke or a relax stroke. EndDrag samples this before clearing its own state to
  /// decide whether to close the undo operation.
  /// </summary>
  public bool IsDragging =>
    (dragKind != WarpHandleKind.None)
    || (boxHandle != ManipulatorHandle.None)
    || bodyDragging
    || (sculptSession?.Active ?? false)
    || relaxing;

  /// <summary>
  /// Raises a change notification on every set, even when the value does not change.
  /// </summary>
  public bool SculptMode
  {
    get => sculptMode;
    set
    {
      sculptMode = value;
      OnPropertyChanged(co.zv(1382855918));
    }
  }

  public SculptTool SculptTool
  {
    get => sculptTool;
    set
    {
      sculptTool = value;
      OnPropertyChanged(co.zv(1382847724));
    }
  }

  /// <summary>
  /// Both Rows and Cols report 0 for a non-warp layer. The grid helpers treat fewer than 2 (or 1)
  /// rows or columns as having no usable grid.
  /// </summary>
  public int Rows => Layer is WarpLayerViewModel wl ? wl.WarpRows : 0;
  public int Cols => Layer is WarpLayerViewModel wl ? wl.WarpCols : 0;

  /// <summary>
  /// Records the drag kind, the point index, the cursor's model position and the dragged element's
  /// starting local value. DragTo later adds the total cursor delta to that start value, so each
  /// move is absolute from the start and rounding does not accumulate. Invalid arguments are
  /// ignored and leave any earlier drag state as it was. An unmatched kind falls back to the
  /// anchor.
  /// </summary>
  public void BeginDrag(WarpHandleKind kind, int index, Point modelPoint)
  {
    if(points == null || kind == WarpHandleKind.None || index < 0 || index >= points.Count)
    {
      return;
    }
    dragKind = kind; dragIndex = index; dragStartModel = modelPoint;
    PointViewModel point = points[index];
    dragStartValue = kind switch
    {
      WarpHandleKind.Point => new Point(GetLocal(point, co.zv(1382831419)), GetLocal(point, co.zv(1382831395))),
      WarpHandleKind.InHandle => new Point(GetLocal(point, co.zv(1382855867)), GetLocal(point, co.zv(1382855853))),
      WarpHandleKind.OutHandle => new Point(GetLocal(point, co.zv(1382855767)), GetLocal(point, co.zv(1382855770))),
      WarpHandleKind.UpHandle => new Point(GetLocal(point, co.zv(1382854840)), GetLocal(point, co.zv(1382854818))),
      WarpHandleKind.DownHandle => new Point(GetLocal(point, co.zv(1382854740)), GetLocal(point, co.zv(1382854744))),
      _ => new Point(GetLocal(point, co.zv(1382831419)), GetLocal(point, co.zv(1382831395)))
    };
    // Multi-drag applies only when an anchor is dragged that belongs to a selection of two or more
    // points. Dragging an unselected anchor moves just that one, even if other points are
    // selected.
    multiDrag = kind == WarpHandleKind.Point && GetSelection().Count > 1 && GetSelection().Contains(index);
    if (multiDrag)
    {
      // The origin of each selected anchor is captured once, so every DragTo can apply the same
      // offset to all of them.
      multiDragOrigins = new List<(int, Point)>(GetSelection().Count);
      foreach (int i in GetSelection().Indices)
      {
        // Stale selection indices that no longer fall inside the point list are skipped.
        if (i >= 0 && i < points.Count)
        {
          PointViewModel pointViewModel = points[i];
          multiDragOrigins.Add((i, new Point(GetLocal(pointViewModel, co.zv(1382831419)), GetLocal(pointViewModel, co.zv(1382831395)))));
        }
      }
    }
    // Closes any open atomic operation and opens a new one, so the whole drag becomes one undo
    // step that EndDrag closes.
    RestartAtomicOperation();
  }

  /// <summary>
  /// Created on first use, which also hooks up the Changed relay before any selection call runs.
  /// </summary>
  private PointSelection GetSelection() => selection ??= CreateSelection();

  /// <summary>
  /// Custom accessors store handlers in the private delegate field. That lets the handler added in
  /// CreateSelection raise the event with this manipulator as sender.
  /// </summary>
  public event EventHandler? SelectionChanged
  {
    add => selectionChanged += value;
    remove => selectionChanged -= value;
  }

  private PointSelection CreateSelection()
  {
    // The selection receives a callback that returns the current point count, which is 0 once
    // points is null.
    PointSelection result = new PointSelection(() => points?.Count ?? 0);
    result.Changed += (a, b) => selectionChanged?.Invoke(this, EventArgs.Empty);
    return result;
  }

  public IReadOnlyCollection<int> SelectedIndices => GetSelection().Indices;
  public int SelectedCount => GetSelection().Count;
  public bool IsPointSelected(int index) => GetSelection().Contains(index);
  public void SetSelection(int index) => GetSelection().Set(index);
  public void SetSelection(IEnumerable<int> indices) => GetSelection().Set(indices);
  public void AddToSelection(IEnumerable<int> indices) => GetSelection().Add(indices);
  public void ToggleSelection(int index) => GetSelection().Toggle(index);
  public void ClearSelection() => GetSelection().Clear();

  private bool IsValidIndex(int index) => points != null && index >= 0 && index < points.Count;

  /// <summary>
  /// Offsets each valid selected anchor by (dx, dy) in local units, for example (10,20) + (1,-2)
  /// gives (11,18). Handles are stored as offsets from their anchor (see CreateHandle), so they
  /// move with it without being touched. Does nothing when the selection is empty.
  /// </summary>
  public void NudgeSelected(double dx, double dy)
  {
    if(points == null || GetSelection().Count == 0)
    {
      return;
    }
    RunAtomic(delegate
    {
      foreach(int index in GetSelection().Indices)
      {
        if(IsValidIndex(index))
        {
          PointViewModel pointViewModel = points![index];
          SetLocal(pointViewModel, co.zv(1382831419), GetLocal(pointViewModel, co.zv(1382831419)) + dx);
          SetLocal(pointViewModel, co.zv(1382831395), GetLocal(pointViewModel, co.zv(1382831395)) + dy);
        }
      }
      // Symmetry runs in a second pass, after every selected anchor has moved, so each mirror
      // copies a final position.
      foreach(int index in GetSelection().Snapshot())
      {
        ApplySymmetry(index);
      }
    });
  }

  /// <summary>
  /// Resets handles to straight lines one third of a grid cell long. For example, a local width of
  /// 300 with 4 columns gives 300 / 3 / 3 = 100 units per handle in X. Handles on the outer edge of
  /// the grid are set to zero. Needs at least a 2x2 grid.
  /// </summary>
  public void ResetHandlesOnSelection()
  {
    if(points == null || points.Count == 0)
    {
      return;
    }
    int cols = Cols;
    int rows = Rows;
    if(cols < 2 || rows < 2)
    {
      return;
    }
    WarpMeshSpace warpMeshSpace = GetMeshSpace();
    double handleX = warpMeshSpace.Width / (cols - 1) / 3.0;
    double handleY = warpMeshSpace.Height / (rows - 1) / 3.0;
    // With no selection, every point is reset.
    IEnumerable<int> indices = ((GetSelection().Count > 0) ? GetSelection().Snapshot() : Enumerable.Range(0, points.Count));
    RunAtomic(delegate
    {
      foreach(int index in indices)
      {
        if(IsValidIndex(index))
        {
          // Decodes the row-major index. With 4 columns, index 6 is row 1, column 2.
          int row = index / cols;
          int col = index % cols;
          PointViewModel pointViewModel = points![index];
          // The in handle points toward the previous column (negative X) and the out handle toward
          // the next column. The up and down handles below follow the same pattern with rows and
          // Y.
          SetLocal(pointViewModel, co.zv(1382855867), (col > 0) ? (0.0 - handleX) : 0.0);
          SetLocal(pointViewModel, co.zv(1382855853), 0.0);
          SetLocal(pointViewModel, co.zv(1382855767), (col < cols - 1) ? handleX : 0.0);
          SetLocal(pointViewModel, co.zv(1382855770), 0.0);
          SetLocal(pointViewModel, co.zv(1382854840), 0.0);
          SetLocal(pointViewModel, co.zv(1382854818), (row > 0) ? (0.0 - handleY) : 0.0);
          SetLocal(pointViewModel, co.zv(1382854740), 0.0);
          SetLocal(pointViewModel, co.zv(1382854744), (row < rows - 1) ? handleY : 0.0);
        }
      }
    });
  }

  /// <summary>
  /// Opens and closes an atomic operation only when none is already active. Inside an ongoing drag,
  /// the edits therefore join the drag's undo step instead of closing it early.
  /// </summary>
  private void RunAtomic(Action action)
  {
    bool wasInAtomicOperation = Layout.UndoContext.InAtomicOperation;
    if(!wasInAtomicOperation)
    {
      Layout.UndoContext.StartAtomicOperation();
    }
    action();
    if(!wasInAtomicOperation)
    {
      Layout.UndoContext.EndAtomicOperation();
    }
  }

  public void SetSmoothHorizontalOnSelection(bool smooth)
  {
    SetSmoothOnSelection(co.zv(1382855055), smooth, NormalizeHorizontalHandles);
  }

  public void SetSmoothVerticalOnSelection(bool smooth)
  {
    SetSmoothOnSelection(co.zv(1382855078), smooth, NormalizeVerticalHandles);
  }

  /// <summary>
  /// Writes the flag on the selection, or on every point when nothing is selected. Turning
  /// smoothing on also makes the paired handles collinear through normalize. Turning it off leaves
  /// the handle values unchanged.
  /// </summary>
  private void SetSmoothOnSelection(string name, bool smooth, Action<PointViewModel> normalize)
  {
    if(points == null)
    {
      return;
    }
    IEnumerable<int> range = ((GetSelection().Count > 0) ? GetSelection().Snapshot() : Enumerable.Range(0, points.Count));
    RunAtomic(delegate
    {
      foreach(int index in range)
      {
        if(IsValidIndex(index))
        {
          PointViewModel pointViewModel = points![index];
          pointViewModel.Properties[name].Value = smooth;
          if(smooth)
          {
            normalize(pointViewModel);
          }
        }
      }
    });
  }

  public bool SelectionAllSmoothHorizontal() => SelectionAllSmooth(co.zv(1382855055));

  public bool SelectionAllSmoothVertical() => SelectionAllSmooth(co.zv(1382855078));

  /// <summary>
  /// Returns true only if every valid point in scope holds exactly the boolean true. A missing or
  /// non-bool value counts as not smooth. With no points the result is false. A selection whose
  /// indices are all out of range skips the loop and yields true.
  /// </summary>
  private bool SelectionAllSmooth(string name)
  {
    if(points == null || points.Count == 0)
    {
      return false;
    }
    IEnumerable<int> range = ((GetSelection().Count > 0) ? GetSelection().Indices : Enumerable.Range(0, points.Count));
    foreach(int item in range)
    {
      if(IsValidIndex(item))
      {
        object? value = points[item].Properties[name].Value;
        if(!(value is bool smooth && smooth))
        {
          return false;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// The in handle takes priority. If it is nonzero, the out handle becomes its negation, so in
  /// (-5,2) makes out (5,-2). Otherwise a nonzero out handle sets in. When both are zero, nothing
  /// changes.
  /// </summary>
  private void NormalizeHorizontalHandles(PointViewModel point)
  {
    double num = GetLocal(point, co.zv(1382855867));
    double num2 = GetLocal(point, co.zv(1382855853));
    double num3 = GetLocal(point, co.zv(1382855767));
    double num4 = GetLocal(point, co.zv(1382855770));
    if(num != 0.0 || num2 != 0.0)
    {
      SetLocal(point, co.zv(1382855767), 0.0 - num);
      SetLocal(point, co.zv(1382855770), 0.0 - num2);
    }
    else if(num3 != 0.0 || num4 != 0.0)
    {
      SetLocal(point, co.zv(1382855867), 0.0 - num3);
      SetLocal(point, co.zv(1382855853), 0.0 - num4);
    }
  }

  /// <summary>
  /// Same rule for the vertical pair, with the up handle taking priority over the down handle.
  /// </summary>
  private void NormalizeVerticalHandles(PointViewModel point)
  {
    double num = GetLocal(point, co.zv(1382854840));
    double num2 = GetLocal(point, co.zv(1382854818));
    double num3 = GetLocal(point, co.zv(1382854740));
    double num4 = GetLocal(point, co.zv(1382854744));
    if(num != 0.0 || num2 != 0.0)
    {
      SetLocal(point, co.zv(1382854740), 0.0 - num);
      SetLocal(point, co.zv(1382854744), 0.0 - num2);
    }
    else if(num3 != 0.0 || num4 != 0.0)
    {
      SetLocal(point, co.zv(1382854840), 0.0 - num3);
      SetLocal(point, co.zv(1382854818), 0.0 - num4);
    }
  }

  /// <summary>
  /// Plain auto-property with no change notification. Bindings that need updates must re-read it
  /// after CycleSymmetry.
  /// </summary>
  public SymmetryMode Symmetry { get; set; } = SymmetryMode.None;

  /// <summary>
  /// Cycles None, Horizontal, Vertical, Both, then wraps back to None.
  /// </summary>
  public void CycleSymmetry()
  {
    Symmetry = Symmetry switch
    {
      SymmetryMode.None => SymmetryMode.Horizontal,
      SymmetryMode.Horizontal => SymmetryMode.Vertical,
      SymmetryMode.Vertical => SymmetryMode.Both,
      _ => SymmetryMode.None
    };
  }

  /// <summary>
  /// During a multi-drag, every moved anchor is mirrored. Otherwise only the single dragged point
  /// is mirrored, which also covers handle drags.
  /// </summary>
  private void ApplySymmetryForDrag()
  {
    if (Symmetry == SymmetryMode.None)
      return;

    if (multiDrag && multiDragOrigins != null)
    {
      foreach (var move in multiDragOrigins)
      {
        ApplySymmetry(move.Item1);
      }
    }
    else if (dragIndex >= 0)
    {
      ApplySymmetry(dragIndex);
    }
  }

  /// <summary>
  /// Copies one point onto its mirror positions in the grid. In a 3x4 grid, index 5 (row 1, col 1)
  /// mirrors horizontally to index 6 (col 2). Vertically it maps to itself (row 1 is the middle
  /// row), which MirrorPoint skips. With Both, the diagonal mirror is also index 6.
  /// </summary>
  private void ApplySymmetry(int index)
  {
    if (Symmetry == SymmetryMode.None || !IsValidIndex(index))
      return;

    int cols = this.Cols;
    int rows = this.Rows;
    if (cols < 2 || rows < 2)
      return;

    int r = index / cols;
    int c = index % cols;

    // These are twice the centre of the mesh space, not sizes. A reflection x to width - x then
    // flips about Left + Width/2. For example, Left 10 and Width 100 give 120, and x = 30 maps to
    // 90.
    double width, height;
    {
      var meshSpace = GetMeshSpace();
      width = 2 * meshSpace.Left + meshSpace.Width;
      height = 2 * meshSpace.Top + meshSpace.Height;
    }

    if (Symmetry == SymmetryMode.Horizontal || Symmetry == SymmetryMode.Both)
    {
      MirrorPoint(index, r * cols + (cols - 1 - c), width, height, flipX: true, flipY: false);
    }

    if (Symmetry == SymmetryMode.Vertical || Symmetry == SymmetryMode.Both)
    {
      MirrorPoint(index, (rows - 1 - r) * cols + c, width, height, flipX: false, flipY: true);
    }

    if (Symmetry == SymmetryMode.Both)
    {
      MirrorPoint(index, (rows - 1 - r) * cols + (cols - 1 - c), width, height, flipX: true, flipY: true);
    }
  }

  /// <summary>
  /// Reflects the source point into the destination. A horizontal flip mirrors X, swaps the in and
  /// out handles with their X negated and keeps their Y, and negates the X of the vertical handles.
  /// A vertical flip does the same with the axes exchanged. The call is skipped when the
  /// destination is the source itself (the centre row or column) or when either index is invalid.
  /// </summary>
  private void MirrorPoint(int src, int dst, double width, double height, bool flipX, bool flipY)
  {
    if (dst == src || !IsValidIndex(src) || !IsValidIndex(dst))
      return;

    PointViewModel s = points![src];

    double px = GetLocal(s, co.zv(1382831419));
    double py = GetLocal(s, co.zv(1382831395));
    double inX = GetLocal(s, co.zv(1382855867));
    double inY = GetLocal(s, co.zv(1382855853));
    double outX = GetLocal(s, co.zv(1382855767));
    double outY = GetLocal(s, co.zv(1382855770));
    double upX = GetLocal(s, co.zv(1382854840));
    double upY = GetLocal(s, co.zv(1382854818));
    double downX = GetLocal(s, co.zv(1382854740));
    double downY = GetLocal(s, co.zv(1382854744));

    if (flipX)
    {
      px = width - px;
      (inX, outX) = (-outX, -inX);
      (inY, outY) = (outY, inY);
      upX = -upX;
      downX = -downX;
    }
    if (flipY)
    {
      py = height - py;
      (upX, downX) = (downX, upX);
      (upY, downY) = (-downY, -upY);
      inY = -inY;
      outY = -outY;
    }

    PointViewModel d = points![dst];
    SetLocal(d, co.zv(1382831419), px);
    SetLocal(d, co.zv(1382831395), py);
    SetLocal(d, co.zv(1382855867), inX);
    SetLocal(d, co.zv(1382855853), inY);
    SetLocal(d, co.zv(1382855767), outX);
    SetLocal(d, co.zv(1382855770), outY);
    SetLocal(d, co.zv(1382854840), upX);
    SetLocal(d, co.zv(1382854818), upY);
    SetLocal(d, co.zv(1382854740), downX);
    SetLocal(d, co.zv(1382854744), downY);

    // The smoothing flags are copied unchanged, so the mirrored point keeps the same handle
    // coupling as its source.
    d.Properties[co.zv(1382855055)].Value = s.Properties[co.zv(1382855055)].Value;
    d.Properties[co.zv(1382855078)].Value = s.Properties[co.zv(1382855078)].Value;
  }

  /// <summary>
  /// Orders valid selected indices ascending. The first and last by index, not by position, define
  /// the line. Each interior anchor is projected orthogonally onto that line, with t = dot(anchor -
  /// first, direction) / |direction|^2. For example, first (0,0), last (10,0) and anchor (4,3) give
  /// t = 0.4 and target (4,0). Needs at least three points.
  /// </summary>
  public void StraightenSelection()
  {
    List<int> interior = GetSelection().Indices
        .Where(IsValidIndex)
        .OrderBy(a => a)
        .ToList();

    if (interior.Count < 3)
      return;

    Point first = GetAnchor(interior[0]);
    Point last = GetAnchor(interior[^1]);
    Vector direction = last - first;
    double lengthSq = direction.LengthSquared;

    if (lengthSq < 1e-06)
      return; // Ends are coincident, parameter is unstable

    RunAtomic(() =>
    {
      for (int i = 1; i < interior.Count - 1; i++)
      {
        double t = (GetAnchor(interior[i]) - first) * direction / lengthSq;
        Point target = first + t * direction;
        SetAnchor(interior[i], target);
      }
    });
  }

  /// <summary>
  /// Spaces the interior anchors evenly between the first and last anchor by index rank, ignoring
  /// where they currently sit. With 5 points from (0,0) to (8,0), the middle three land at x = 2, 4
  /// and 6.
  /// </summary>
  public void DistributeSelection()
  {
    List<int> range = GetSelection().Indices
        .Where(IsValidIndex)
        .OrderBy(a => a)
        .ToList();

    if (range.Count < 3)
      return;

    Point first = GetAnchor(range[0]);
    Point last = GetAnchor(range[^1]);

    RunAtomic(() =>
    {
      for (int i = 1; i < range.Count - 1; i++)
      {
        double t = (double)i / (range.Count - 1);
        Point target = first + t * (last - first);
        SetAnchor(range[i], target);
      }
    });
  }

  /// <summary>
  /// Anchor position in local coordinates. The index must be in range.
  /// </summary>
  private Point GetAnchor(int index)
  {
    PointViewModel p = points![index];
    return new Point(GetLocal(p, co.zv(1382831419)), GetLocal(p, co.zv(1382831395)));
  }

  private void SetAnchor(int index, Point target)
  {
    PointViewModel p = points![index];
    SetLocal(p, co.zv(1382831419), target.X);
    SetLocal(p, co.zv(1382831395), target.Y);
  }

  /// <summary>
  /// The bounding box is measured over all selected anchors before any of them moves, so every
  /// point aligns to the same value. Each mode changes one axis only. Needs at least two valid
  /// points.
  /// </summary>
  public void AlignSelection(PointAlign mode)
  {
    var valid = GetSelection().Indices.Where(IsValidIndex).ToList();
    if (valid.Count < 2)
      return;

    double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
    foreach (int i in valid)
    {
      Point p = GetAnchor(i);
      xMin = Math.Min(xMin, p.X);
      xMax = Math.Max(xMax, p.X);
      yMin = Math.Min(yMin, p.Y);
      yMax = Math.Max(yMax, p.Y);
    }

    double xCenter = (xMin + xMax) / 2.0;
    double yCenter = (yMin + yMax) / 2.0;

    RunAtomic(() =>
    {
      foreach (int i in valid)
      {
        // Point is a struct, so the switch edits a local copy and SetAnchor writes it back. An
        // unlisted mode writes the anchor back unchanged.
        Point p = GetAnchor(i);
        switch (mode)
        {
          case PointAlign.Left: p.X = xMin; break;
          case PointAlign.Right: p.X = xMax; break;
          case PointAlign.CenterHorizontal: p.X = xCenter; break;
          case PointAlign.Top: p.Y = yMin; break;
          case PointAlign.Bottom: p.Y = yMax; break;
          case PointAlign.CenterVertical: p.Y = yCenter; break;
        }
        SetAnchor(i, p);
      }
    });
  }

  /// <summary>
  /// Built once, with callbacks for planning a stroke, restarting the undo operation at stroke
  /// start, closing it if still open at stroke end, and writing values through SetLocal. The
  /// session keeps the collection reference it received at creation, so points must be non-null on
  /// first use.
  /// </summary>
  private SculptSession GetSculptSession()
  {
    return sculptSession ??= new SculptSession(
      points!,
      PlanSculpt,
      RestartAtomicOperation,
      () =>
      {
        if(Layout.UndoContext.InAtomicOperation)
        {
          Layout.UndoContext.EndAtomicOperation();
        }
      },
      SetLocal
    );
  }

  /// <summary>
  /// Moves a value toward a target by a fraction. With current 10, target 20 and amount 0.25, the
  /// new value is 12.5. An amount of 0 leaves the value and 1 reaches the target.
  /// </summary>
  private void BlendLocal(PointViewModel point, string name, double target, double amount)
  {
    double current = this.GetLocal(point, name);
    this.SetLocal(point, name, current + (target - current) * amount);
  }

  /// <summary>
  /// The Relax tool bypasses the sculpt session and keeps its own state. Resetting the timestamp
  /// keeps an earlier stroke's time from delaying the first step.
  /// </summary>
  public void BeginPush(Point modelPoint)
  {
    if (SculptTool == SculptTool.Relax)
    {
      relaxing = true;
      lastRelaxTick = 0L;
      RestartAtomicOperation();
      return;
    }
    GetSculptSession().Begin(modelPoint);
  }

  /// <summary>
  /// Relax steps are throttled to at most one per StepIntervalMs, measured with
  /// Environment.TickCount64. Calls that arrive sooner are dropped, not queued. Other tools forward
  /// to the session if one exists.
  /// </summary>
  public void PushTo(Point modelPoint, double radiusModel)
  {
    if (relaxing)
    {
      long now = Environment.TickCount64;
      if(now - lastRelaxTick >= SculptRelax.StepIntervalMs)
      {
        lastRelaxTick = now;
        RelaxAt(modelPoint, radiusModel);
        return;
      }
      return;
    }
    sculptSession?.PushTo(modelPoint, radiusModel);
  }

  /// <summary>
  /// One relax step. Every anchor is read into a snapshot first, so all neighbour and handle
  /// calculations use positions from before this step and the result does not depend on iteration
  /// order.
  /// </summary>
  private void RelaxAt(Point center, double radius)
  {
    int cols = this.Cols;
    int rows = this.Rows;
    // A near-zero radius is skipped because the distance is divided by it. The cols guard protects
    // the row and column divisions.
    if(points == null || radius <= 0.000001 || cols < 1)
    {
      return;
    }
    int count = this.points.Count;
    Point[] array = new Point[count];
    for(int c = 0; c < count; c++)
    {
      array[c] = this.GetAnchor(c);
    }
    for (int c = 0; c < count; c++)
    {
      // Points where the falloff is zero or negative are left untouched.
      double rawStrength = SculptMath.Falloff((array[c] - center).Length / radius);
      if(!(rawStrength <= 0))
      {
        int r = c / cols;
        int col = c % cols;
        PointViewModel pointViewModel = points[c];
        double strength = rawStrength * SculptRelax.HandleStrength;
        // For interior columns, the out handle blends toward (right - left) / 6, one third of the
        // average cell spacing, and the in handle toward its negation. Neighbours at x 0 and 60
        // give a target of 10. The point is then marked smooth.
        if(col > 0 && col < cols - 1)
        {
          double dx = (array[c + 1].X - array[c - 1].X) / 6.0;
          double dy = (array[c + 1].Y - array[c - 1].Y) / 6.0;
          BlendLocal(pointViewModel, co.zv(1382855767), dx, strength);
          BlendLocal(pointViewModel, co.zv(1382855770), dy, strength);
          BlendLocal(pointViewModel, co.zv(1382855867), -dx, strength);
          BlendLocal(pointViewModel, co.zv(1382855853), -dy, strength);
          pointViewModel.Properties[co.zv(1382855055)].Value = true;
        }
        // Same treatment for interior rows, using the anchors directly above and below.
        if (r > 0 && r < rows - 1)
        {
          double dx = (array[c + cols].X - array[c - cols].X) / 6.0;
          double dy = (array[c + cols].Y - array[c - cols].Y) / 6.0;
          BlendLocal(pointViewModel, co.zv(1382854740), dx, strength);
          BlendLocal(pointViewModel, co.zv(1382854744), dy, strength);
          BlendLocal(pointViewModel, co.zv(1382854840), -dx, strength);
          BlendLocal(pointViewModel, co.zv(1382854818), -dy, strength);
          pointViewModel.Properties[co.zv(1382855078)].Value = true;
        }
        // The anchor moves toward the average of its grid neighbours, scaled by the falloff and by
        // the anchor strength.
        double anchorXNeighborhoodTotal = 0.0;
        double anchorYNeighborhoodTotal = 0.0;
        int neighborCount = 0;
        foreach(int item in Neighbors(c))
        {
          anchorXNeighborhoodTotal += array[item].X;
          anchorYNeighborhoodTotal += array[item].Y;
          neighborCount++;
        }
        if(neighborCount > 0)
        {
          double anchorStrength = rawStrength * SculptRelax.AnchorStrength;
          SetLocal(pointViewModel, co.zv(1382831419), array[c].X + (anchorXNeighborhoodTotal / neighborCount - array[c].X) * anchorStrength);
          SetLocal(pointViewModel, co.zv(1382831395), array[c].Y + (anchorYNeighborhoodTotal / neighborCount - array[c].Y) * anchorStrength);
        }
      }
    }
  }

  /// <summary>
  /// Ends whichever stroke kind BeginPush started. For relax, the undo operation is closed here.
  /// For other tools, the session's end callback closes it.
  /// </summary>
  public void EndPush()
  {
    if(relaxing)
    {
      relaxing = false;
      if(Layout.UndoContext.InAtomicOperation)
      {
        Layout.UndoContext.EndAtomicOperation();
      }
    }
    else
    {
      sculptSession?.End();
    }
  }

  /// <summary>
  /// Yields the 4-connected grid neighbours in the order left, right, up, down. A corner gives 2,
  /// an edge point 3 and an interior point 4.
  /// </summary>
  private IEnumerable<int> Neighbors(int index)
  {
    int cols = this.Cols;
    int rows = this.Rows;
    if(cols < 1)
    {
      yield break;
    }
    int r = index / cols;
    int col = index % cols;
    if(col > 0)
    {
      yield return index - 1;
    }
    if(col < cols - 1)
    {
      yield return index + 1;
    }
    if(r > 0)
    {
      yield return index - cols;
    }
    if(r < rows - 1)
    {
      yield return index + cols;
    }
  }

  /// <summary>
  /// Builds one plan per point for the sculpt session. Each plan holds the anchor, its distance to
  /// the cursor, and one entry per existing adjacent segment. Each entry names the handle that
  /// shapes that segment and carries a distance measured on the segment's curve near that handle's
  /// end. points must be non-null.
  /// </summary>
  private List<SculptPointPlan> PlanSculpt(Point modelPoint)
  {
    int cols = this.Cols;
    int rows = this.Rows;
    List<SculptPointPlan> plans = new List<SculptPointPlan>(this.points!.Count);
    for(int i = 0; i < this.points.Count; i++)
    {
      int r = (cols > 0) ? (i / cols) : 0;
      int c = (cols > 0) ? (i % cols) : 0;
      Point point = this.GetAnchor(i);
      SculptPointPlan sculptPointPlan = new SculptPointPlan
      {
        Anchor = point,
        AnchorDist = (point - modelPoint).Length,
        Handles = new List<SculptHandle>(4)
      };
      if (c > 0)
        sculptPointPlan.Handles.Add(this.CreateHandle(i, co.zv(1382855867), co.zv(1382855853), this.SegmentDistance(i - 1, i, false, false, modelPoint)));
      if (c < cols - 1)
        sculptPointPlan.Handles.Add(this.CreateHandle(i, co.zv(1382855767), co.zv(1382855770), this.SegmentDistance(i, i + 1, false, true, modelPoint)));
      if (r > 0)
        sculptPointPlan.Handles.Add(this.CreateHandle(i, co.zv(1382854840), co.zv(1382854818), this.SegmentDistance(i - cols, i, true, false, modelPoint)));
      if(r < rows - 1)
      {
        sculptPointPlan.Handles.Add(this.CreateHandle(i, co.zv(1382854740), co.zv(1382854744), this.SegmentDistance(i, i + cols, true, true, modelPoint)));
      }
      plans.Add(sculptPointPlan);
    }
    return plans;
  }

  private double GetLocalAt(int i, string str)
  {
    return this.GetLocal(this.points![i], str);
  }

  /// <summary>
  /// The endpoint is the handle tip in absolute local coordinates, meaning the anchor plus the
  /// handle offset. The property names are kept so the session can write new offsets back through
  /// SetLocal.
  /// </summary>
  private SculptHandle CreateHandle(int i, string str, string str2, double h)
  {
    return new SculptHandle
    {
      OffsetXProp = str,
      OffsetYProp = str2,
      Endpoint = new Point(this.GetLocalAt(i, co.zv(1382831419)) + this.GetLocalAt(i, str), this.GetLocalAt(i, co.zv(1382831395)) + this.GetLocalAt(i, str2)),
      Dist = h
    };
  }

  /// <summary>
  /// Forms the cubic segment between two grid neighbours. It runs from the first anchor, through
  /// the first anchor's out (or down) handle tip and the second anchor's in (or up) handle tip, to
  /// the second anchor. It passes the segment to SculptMath.SurfaceDist with the parameter 1/3 when
  /// the handle belongs to the start point and 2/3 when it belongs to the end point.
  /// </summary>
  private double SegmentDistance(int listIndex1, int listIndex2, bool vertical, bool nearStart, Point p3)
  {
    Point point = this.GetAnchor(listIndex1);
    Point point2 = this.GetAnchor(listIndex2);
    Point p4 = vertical ? new Point(point.X + this.GetLocalAt(listIndex1, co.zv(1382854740)), point.Y + this.GetLocalAt(listIndex1, co.zv(1382854744))) : new Point(point.X + this.GetLocalAt(listIndex1, co.zv(1382855767)), point.Y + this.GetLocalAt(listIndex1, co.zv(1382855770)));
    Point p5 = vertical ? new Point(point2.X + this.GetLocalAt(listIndex2, co.zv(1382854840)), point2.Y + this.GetLocalAt(listIndex2, co.zv(1382854818))) : new Point(point2.X + this.GetLocalAt(listIndex2, co.zv(1382855867)), point2.Y + this.GetLocalAt(listIndex2, co.zv(1382855853)));
    return SculptMath.SurfaceDist(point, p4, p5, point2, nearStart ? 0.3333333333333333 : 0.6666666666666666, p3);
  }

  /// <summary>
  /// Captures the mesh space, the curve bounding box, its centre and the layer rotation at the
  /// start of the gesture. ResizeBox and RotateBoxBy always work relative to these captured values,
  /// not incrementally.
  /// </summary>
  public void BeginBoxDrag(ManipulatorHandle handle, Point modelPoint)
  {
    if (this.points == null || this.points.Count == 0 || handle == ManipulatorHandle.None)
    {
      return;
    }
    this.boxHandle = handle;
    this.boxStartSpace = this.GetMeshSpace();
    this.GetBounds(out this.boxLeft, out this.boxTop, out var num, out var num2);
    this.boxWidth = num - this.boxLeft;
    this.boxHeight = num2 - this.boxTop;
    this.boxCenter = new Point(this.boxLeft + this.boxWidth * 0.5, this.boxTop + this.boxHeight * 0.5);
    this.boxStartRotation = this.GetRotation();
    this.RestartAtomicOperation();
  }

  /// <summary>
  /// Reads the layer's start position as doubles. DragTo adds the total cursor delta to them.
  /// Unlike the other Begin methods, this one does not check points.
  /// </summary>
  public void BeginBodyDrag(Point modelPoint)
  {
    this.bodyDragging = true;
    this.bodyDragStart = modelPoint;
    this.bodyStartX = (double)this.Layer.Properties[co.zv(1382830870)][co.zv(1382814949)].Value;
    this.bodyStartY = (double)this.Layer.Properties[co.zv(1382830873)][co.zv(1382814949)].Value;
    this.RestartAtomicOperation();
  }

  /// <summary>
  /// The delta is the total since BeginBoxDrag, snapped and then added to the starting rotation.
  /// With a snap of 15, a start of 10 and a raw delta of 22, the result is 10 + 15 = 25.
  /// </summary>
  public void RotateBoxBy(double rawDeltaDegrees)
  {
    this.SetRotation(this.boxStartRotation + SnapRotation(rawDeltaDegrees));
  }

  /// <summary>
  /// Precedence is body move, then box handle, then point or handle drag. The rotation box handle
  /// does nothing here because RotateBoxBy drives it.
  /// </summary>
  public void DragTo(Point modelPoint)
  {
    if(points == null)
    {
      return;
    }
    if(bodyDragging)
    {
      Point point = SnapPoint(new Point(bodyStartX + (modelPoint.X - bodyDragStart.X), bodyStartY + (modelPoint.Y - bodyDragStart.Y)));
      Layer.Properties[co.zv(1382830870)][co.zv(1382814949)].Value = point.X;
      Layer.Properties[co.zv(1382830873)][co.zv(1382814949)].Value = point.Y;
      return;
    }
    if(boxHandle != ManipulatorHandle.None)
    {
      if(boxHandle != ManipulatorHandle.Rotation)
      {
        ResizeBox(modelPoint);
      }
      return;
    }
    if(dragKind == WarpHandleKind.None)
    {
      return;
    }
    Vector vector = modelPoint - dragStartModel;
    PointViewModel P = points[dragIndex];
    switch(dragKind)
    {
      case WarpHandleKind.Point:
      {
        // Only the dragged anchor's absolute position is snapped. In a multi-drag, that snapped
        // offset is applied to every origin, so the selection keeps its shape and the others may
        // land off the snap grid.
        Point modelPoint2 = SnapPoint(new Point(dragStartValue.X + vector.X, dragStartValue.Y + vector.Y));
        if(multiDrag && multiDragOrigins != null)
        {
          double num = modelPoint2.X - dragStartValue.X;
          double num2 = modelPoint2.Y - dragStartValue.Y;
          foreach((int index, Point orig) in multiDragOrigins)
          {
            PointViewModel P2 = points[index];
            SetLocal(P2, co.zv(1382831419), orig.X + num);
            SetLocal(P2, co.zv(1382831395), orig.Y + num2);
          }
        }
        else
        {
          SetLocal(P, co.zv(1382831419), modelPoint2.X);
          SetLocal(P, co.zv(1382831395), modelPoint2.Y);
        }
        break;
      }
      // Handle drags are not snapped. The opposite handle is mirrored only when the point is
      // smooth and has a neighbour on the side that handle faces, so an edge point's zero-length
      // outer handle stays zero.
      case WarpHandleKind.InHandle:
      {
        double num3 = dragStartValue.X + vector.X;
        double num4 = dragStartValue.Y + vector.Y;
        SetLocal(P, co.zv(1382855867), num3);
        SetLocal(P, co.zv(1382855853), num4);
        if (IsSmoothHorizontal(P) && HasNeighbor(dragIndex, 1, 0))
        {
          SetLocal(P, co.zv(1382855767), 0.0 - num3);
          SetLocal(P, co.zv(1382855770), 0.0 - num4);
        }
        break;
      }
      case WarpHandleKind.OutHandle:
      {
        double num5 = dragStartValue.X + vector.X;
        double num6 = dragStartValue.Y + vector.Y;
        SetLocal(P, co.zv(1382855767), num5);
        SetLocal(P, co.zv(1382855770), num6);
        if (IsSmoothHorizontal(P) && HasNeighbor(dragIndex, -1, 0))
        {
          SetLocal(P, co.zv(1382855867), 0.0 - num5);
          SetLocal(P, co.zv(1382855853), 0.0 - num6);
        }
        break;
      }
      case WarpHandleKind.UpHandle:
      {
        double num7 = dragStartValue.X + vector.X;
        double num8 = dragStartValue.Y + vector.Y;
        SetLocal(P, co.zv(1382854840), num7);
        SetLocal(P, co.zv(1382854818), num8);
        if (IsSmoothVertical(P) && HasNeighbor(dragIndex, 0, 1))
        {
          SetLocal(P, co.zv(1382854740), 0.0 - num7);
          SetLocal(P, co.zv(1382854744), 0.0 - num8);
        }
        break;
      }
      case WarpHandleKind.DownHandle:
      {
        double num9 = dragStartValue.X + vector.X;
        double num10 = dragStartValue.Y + vector.Y;
        SetLocal(P, co.zv(1382854740), num9);
        SetLocal(P, co.zv(1382854744), num10);
        if (IsSmoothVertical(P) && HasNeighbor(dragIndex, 0, -1))
        {
          SetLocal(P, co.zv(1382854840), 0.0 - num9);
          SetLocal(P, co.zv(1382854818), 0.0 - num10);
        }
        break;
      }
    }
    // Mirroring runs after every move so the symmetric copies track the drag live.
    ApplySymmetryForDrag();
  }

  private static bool IsSmoothHorizontal(PointViewModel point)
  {
    return point.Properties[co.zv(1382855055)].Value is bool smooth && smooth;
  }

  private static bool IsSmoothVertical(PointViewModel point)
  {
    return point.Properties[co.zv(1382855078)].Value is bool smooth && smooth;
  }

  /// <summary>
  /// Checks whether the grid cell at the given column and row offset exists. In a 4-column grid,
  /// index 3 (the last column) has no neighbour at dCol = 1.
  /// </summary>
  private bool HasNeighbor(int index, int dCol, int dRow)
  {
    int cols = this.Cols;
    int rows = this.Rows;
    if(cols < 1 || rows < 1)
    {
      return false;
    }
    int col = index % cols + dCol;
    int row = index / cols + dRow;
    if(col >= 0 && col < cols && row >= 0 && row < rows)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Scales the mesh from a pivot. Dragging the right edge pivots on the left edge, dragging the
  /// left edge pivots on the right edge, and Ctrl pivots on the box centre. With left 0, width 100
  /// and the cursor at x 150 on the right handle, the scale is 1.5. Dragging past the pivot gives a
  /// negative scale, which flips the mesh.
  /// </summary>
  private void ResizeBox(Point modelPoint)
  {
    Point point = this.SnapPoint(modelPoint);
    bool bLeftSide = this.boxHandle is ManipulatorHandle.Left or ManipulatorHandle.TopLeft or ManipulatorHandle.BottomLeft;
    bool bRightSide = this.boxHandle is ManipulatorHandle.TopRight or ManipulatorHandle.Right or ManipulatorHandle.BottomRight;
    bool bTopSide = this.boxHandle is ManipulatorHandle.TopLeft or ManipulatorHandle.Top or ManipulatorHandle.TopRight;
    bool bBottomSide = this.boxHandle is ManipulatorHandle.BottomRight or ManipulatorHandle.Bottom or ManipulatorHandle.BottomLeft;
    bool bHorizontalRadius = bLeftSide || bRightSide;
    bool bVerticalRadius = bTopSide || bBottomSide;
    // The modifier keys are polled on every move, so pressing or releasing them mid-drag changes
    // the behaviour immediately.
    bool bAroundCenter = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    bool bShiftSymmetry = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
    double num = this.boxLeft;
    double num2 = this.boxLeft + this.boxWidth;
    double num3 = this.boxTop;
    double num4 = this.boxTop + this.boxHeight;
    double x = this.boxCenter.X;
    double y = this.boxCenter.Y;
    double num5 = bAroundCenter ? x : num;
    double num6 = 1.0;
    // The guard avoids division by a zero-width box. The scale stays 1 for handles that do not
    // touch this axis.
    if(bHorizontalRadius && this.boxWidth > 0.000001)
    {
      if(bAroundCenter)
      {
        // Around the centre, the scale is the cursor's offset from the centre divided by the
        // dragged edge's offset from the centre.
        double num7 = (bRightSide ? num2 : num);
        num5 = x;
        num6 = (point.X - x) / (num7 - x);
      }
      else if(bRightSide)
      {
        num5 = num;
        num6 = (point.X - num) / this.boxWidth;
      }
      else
      {
        num5 = num2;
        num6 = (num2 - point.X) / this.boxWidth;
      }
    }
    double num8 = (bAroundCenter ? y : num3);
    double num9 = 1.0;
    if(bVerticalRadius && this.boxHeight > 0.000001)
    {
      if(bAroundCenter)
      {
        double num10 = (bBottomSide ? num4 : num3);
        num8 = y;
        num9 = (point.Y - y) / (num10 - y);
      }
      else if(bBottomSide)
      {
        num8 = num3;
        num9 = (point.Y - num3) / this.boxHeight;
      }
      else
      {
        num8 = num4;
        num9 = (num4 - point.Y) / this.boxHeight;
      }
    }
    // With Shift held, a corner handle gives both axes the larger magnitude while each keeps its
    // sign, so 1.2 and -0.8 become 1.2 and -1.2. An edge handle copies its own factor, as an
    // absolute value, onto the other axis and pivots that axis on the centre.
    if(bShiftSymmetry)
    {
      if(bHorizontalRadius && bVerticalRadius)
      {
        double num11 = Math.Max(Math.Abs(num6), Math.Abs(num9));
        num6 = ((num6 < 0.0) ? (0.0 - num11) : num11);
        num9 = ((num9 < 0.0) ? (0.0 - num11) : num11);
      }
      else if(bHorizontalRadius)
      {
        num9 = Math.Abs(num6);
        num8 = y;
      }
      else if(bVerticalRadius)
      {
        num6 = Math.Abs(num9);
        num5 = x;
      }
    }
    // The mesh space captured at the start is scaled about the pivot. For example, a left edge of
    // 20 with pivot 0 and scale 1.5 becomes 30, and the width becomes 1.5 times the start width.
    if(Layer is WarpLayerViewModel wl)
    {
      var mesh = boxStartSpace;
      wl.SetMeshPlacement(num5 + (mesh.Left - num5) * num6, num8 + (mesh.Top - num8) * num9, mesh.Width * num6, mesh.Height * num9);
    }
  }

  /// <summary>
  /// Reports the curve bounds in local coordinates. rotation stays 0 here. With no points, the
  /// method returns false and all outputs are zero.
  /// </summary>
  public bool TryGetModelFrame(out double left, out double top, out double width, out double height, out double rotation)
  {
    left = (top = (width = (height = (rotation = 0.0))));
    if(points == null || points.Count == 0)
    {
      return false;
    }
    GetBounds(out left, out top, out var right, out var bottom);
    width = right - left;
    height = bottom - top;
    return true;
  }

  /// <summary>
  /// Bounds come from WarpPresetMesh.Bounds over every point in local space, including handles,
  /// with the grid dimensions passed along.
  /// </summary>
  private void GetBounds(out double left, out double top, out double right, out double bottom)
  {
    List<WarpMeshPoint> list = new List<WarpMeshPoint>(this.points!.Count);
    for(int i = 0; i < this.points.Count; i++)
    {
      list.Add(this.LocalPoint(i));
    }
    Rect rect = WarpPresetMesh.Bounds(list, Rows, Cols);
    left = rect.Left;
    top = rect.Top;
    right = rect.Right;
    bottom = rect.Bottom;
  }

  /// <summary>
  /// The rotation is stored on a layer property that must hold a double.
  /// </summary>
  private double GetRotation()
  {
    return (double)this.Layer.Properties[co.zv(1382833332)][co.zv(1382814949)].Value;
  }

  private void SetRotation(double degrees)
  {
    this.Layer.Properties[co.zv(1382833332)][co.zv(1382814949)].Value = degrees;
  }

  /// <summary>
  /// A snap of 0 or less disables snapping. Math.Round defaults to rounding halves to even, so with
  /// a snap of 15, 22.5 becomes 30 and 37.5 also becomes 30.
  /// </summary>
  private static double SnapRotation(double degrees)
  {
    double rotationSnap = Globals.Instance.Settings.Model.RotationSnap;
    if(rotationSnap <= 0.0)
    {
      return degrees;
    }
    return Math.Round(degrees / rotationSnap) * rotationSnap;
  }

  /// <summary>
  /// Clears the point, box, body and multi-drag state, but not the sculpt or relax state, which
  /// EndPush owns. The undo operation is closed only if a gesture was active, so a stray call does
  /// not end an operation opened elsewhere.
  /// </summary>
  public void EndDrag()
  {
    bool hadActiveDrag = IsDragging;
    dragKind = WarpHandleKind.None;
    dragIndex = -1;
    boxHandle = ManipulatorHandle.None;
    bodyDragging = false;
    multiDrag = false;
    multiDragOrigins = null;
    if(hadActiveDrag && Layout.UndoContext.InAtomicOperation)
    {
      Layout.UndoContext.EndAtomicOperation();
    }
  }

  /// <summary>
  /// Ending before starting keeps one gesture from folding into an operation that an earlier
  /// gesture left open.
  /// </summary>
  private void RestartAtomicOperation()
  {
    if(Layout.UndoContext.InAtomicOperation)
    {
      Layout.UndoContext.EndAtomicOperation();
    }
    Layout.UndoContext.StartAtomicOperation();
  }

  public override void LeftButtonDown(ManipulatorHandle controlPoint, Point point, Rect parentRect)
  {
  }

  public override void MouseMove(Point point, Rect parentRect)
  {
  }

  public override void LeftButtonUp(Point point, Rect parentRect)
  {
  }

  /// <summary>
  /// Unsubscribes from the layer and drops the point collection. Afterwards the null-checked
  /// commands return early.
  /// </summary>
  public override void Release()
  {
    if(warpLayer != null)
    {
      warpLayer.PropertyChanged -= OnWarpLayerPropertyChanged;
      warpLayer = null;
    }
    points = null;
    base.Release();
  }

  /// <summary>
  /// None when no point or handle is being dragged.
  /// </summary>
  private WarpHandleKind dragKind;

  /// <summary>
  /// Stays at -1 between drags. ApplySymmetryForDrag uses this to skip mirroring.
  /// </summary>
  private int dragIndex = -1;

  /// <summary>
  /// Cursor model position at BeginDrag. DragTo subtracts it to get the total delta.
  /// </summary>
  private System.Windows.Point dragStartModel;

  private ManipulatorHandle boxHandle = ManipulatorHandle.None;

  /// <summary>
  /// Local coordinates of the dragged anchor or handle offset at BeginDrag.
  /// </summary>
  private System.Windows.Point dragStartValue;

  /// <summary>
  /// Mesh space at BeginBoxDrag, which ResizeBox scales as a whole.
  /// </summary>
  private WarpMeshSpace boxStartSpace;

  /// <summary>
  /// Curve bounding box at BeginBoxDrag. It supplies the pivots and the scale denominators.
  /// </summary>
  private double boxLeft;

  private double boxTop;

  private double boxWidth;

  private double boxHeight;

  private System.Windows.Point boxCenter;

  /// <summary>
  /// Layer rotation at BeginBoxDrag.
  /// </summary>
  private double boxStartRotation;

  private bool bodyDragging;

  private System.Windows.Point bodyDragStart;

  /// <summary>
  /// Layer position at BeginBodyDrag.
  /// </summary>
  private double bodyStartX;

  private double bodyStartY;

  private bool sculptMode;

  private SculptTool sculptTool;

  private bool relaxing;

  /// <summary>
  /// TickCount64 value of the last relax step, used for throttling.
  /// </summary>
  private long lastRelaxTick;

  /// <summary>
  /// Created on the first non-relax push and reused for later strokes.
  /// </summary>
  private SculptSession? sculptSession;

  private PointSelection? selection;

  private bool multiDrag;

  /// <summary>
  /// Each selected anchor's index and its local position at the start of a multi-drag.
  /// </summary>
  private List<(int Index, System.Windows.Point Original)>? multiDragOrigins;

  private WarpLayerViewModel? warpLayer;

  private EventHandler? selectionChanged;

  /// <summary>
  /// Identifies the element being dragged. InHandle and OutHandle face the previous and next
  /// column, and UpHandle and DownHandle face the previous and next row.
  /// </summary>
  public enum WarpHandleKind
  {
    None,
    Point,
    InHandle,
    OutHandle,
    UpHandle,
    DownHandle
  }

  /// <summary>
  /// Mirror axes used by ApplySymmetry. Both mirrors horizontally, vertically and diagonally.
  /// </summary>
  public enum SymmetryMode
  {
    None,
    Horizontal,
    Vertical,
    Both
  }
}
