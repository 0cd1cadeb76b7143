/*
 * Lets the user draw a shape layer point by point with the mouse. The first left press creates a
 * ShapeLayer with one subpath, opens an atomic undo operation and adds the layer to the layout.
 * Each press adds a point that follows the mouse until release; after that the tool waits for the
 * next press and shows a preview position. Pressing and releasing near the first point of a path
 * with enough points closes the shape, and deselecting the tool keeps an open shape of two or more
 * points. Finalizing, cancelling down to zero points and deselecting each end the atomic operation
 * and clear the new layer.
 */
using Cocktail.Model.Layers;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class ShapeToolViewModel : ToolViewModel
{
    /// <summary>
    /// Tool settings such as stroke thickness and brushes, which each new layer copies from.
    /// </summary>
    private ShapeTool _model;
    /// <summary>
    /// The layer being drawn; null whenever no drawing is in progress.
    /// </summary>
    private ShapeLayer _newLayer;
    private ShapeToolState _state;
    /// <summary>
    /// Set on a press within 10 units of the first point; the following release closes the shape
    /// only if it is still that close.
    /// </summary>
    private bool _isPreview;

    protected override void Init()
    {
        ShortcutKey = new KeyGesture(Key.F5, ModifierKeys.Shift);
        Name = "Shape Tool";
        Description = "Shape Tool: Create Shape layers by clicking to place points." + "\n" +
            "Shortcut key: " + ShortcutKey.DisplayString;
        Icon = Application.Current.Resources["Path_ShapeTool"] as System.Windows.Media.Geometry;
        _model = new ShapeTool();
        // Tool settings are bound to UndoManager.NullContext rather than to the layout's undo
        // context.
        Properties = new PropertyCollection(_model, UndoManager.NullContext);
    }

    public ShapeToolState ToolState
    {
        get { return _state; }
        
        protected set
        {
            _state = value;
            OnPropertyChanged(nameof(ToolState));
        }
    }

    /// <summary>
    /// Only the first subpath is ever used. With no drawing in progress a new empty collection is
    /// returned on each read, so a PropertyChanged for Points is raised whenever _newLayer is set
    /// or cleared.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Cocktail.Model.Layers.ShapePoint> Points
    {
        get
        {
            if (_newLayer != null)
            {
                return _newLayer.SubPaths[0].Points;
            }
            return new System.Collections.ObjectModel.ObservableCollection<Cocktail.Model.Layers.ShapePoint>();
        }
    }

    public double PreviewX
    {
        get;
        set { field = value; OnPropertyChanged(nameof(PreviewX)); }
    }

    public double PreviewY
    {
        get;
        set { field = value; OnPropertyChanged(nameof(PreviewY)); }
    }

    public bool ShowPreview
    {
        get;
        set { field = value; OnPropertyChanged(nameof(ShowPreview)); }
    }

    public ShapeToolViewModel(LayoutViewModel layout) : base(layout)
    {
    }

    /// <summary>
    /// Presses are ignored while a point is being dragged. Each accepted press appends a point and
    /// switches to DraggingPoint.
    /// </summary>
    public override void LeftButtonDown(Point point)
    {
        var p = SnapPoint(point);
        if (ToolState == ShapeToolState.None || ToolState == ShapeToolState.AwaitingNextPoint)
        {
            if (_newLayer == null)
            {
                IsActive = true;
                _newLayer = new ShapeLayer
                {
                    StrokeThickness = _model.StrokeThickness
                };
                _newLayer.AddSubPath();
                _newLayer.Stroke = (BrushHolder)_model.Stroke.Brush.Clone();
                _newLayer.Fill = (BrushHolder)_model.Fill.Brush.Clone();
                // The atomic operation opened here stays open across all following clicks. It ends
                // only in FinalizeDrawing, in Cancel when the last point is removed, or in
                // OnDeselected, so the layer and all its points fall inside one atomic operation.
                m_layout.UndoContext.StartAtomicOperation();
                m_layout.Layers.Add(_newLayer);
                OnPropertyChanged(nameof(Points));
            }
            else if (_newLayer.SubPaths[0].Points.Count > 2)
            {
                // Check if the first point has been clicked.
                var firstPoint = _newLayer.SubPaths[0].Points[0];
                // The count is checked before the new point is added, so at least three points
                // must already exist. Example: with points (0,0), (100,0) and (100,100), a press
                // at (3,4) is 5 units from the first point, so it arms the close.
                if (System.Math.Sqrt(System.Math.Pow(p.X - firstPoint.X, 2) + System.Math.Pow(p.Y - firstPoint.Y, 2)) < 10)
                {
                    _isPreview = true;
                }
            }
            // Add new point at mouse position (while in drag mode)
            var newPoint = new ShapePoint
            {
                X = p.X,
                Y = p.Y
            };
            // The point is added even when the close is armed; the release removes it again if the
            // close is confirmed.
            _newLayer.SubPaths[0].Points.Add(newPoint);
            ToolState = ShapeToolState.DraggingPoint;
        }
    }

    /// <summary>
    /// Continuing the example, releasing at (3,4) with four points removes the duplicate fourth
    /// point and finalizes a closed three-point shape. Releasing farther than 10 units away keeps
    /// the point and waits for the next one.
    /// </summary>
    public override void LeftButtonUp(Point point)
    {
        if (ToolState == ShapeToolState.DraggingPoint)
        {
            var p = SnapPoint(point);
            if (_newLayer != null && _newLayer.SubPaths[0].Points.Count > 0)
            {
                // Finish drag by stopping preview movement of last point
                var activePoint = _newLayer.SubPaths[0].Points[_newLayer.SubPaths[0].Points.Count - 1];
                activePoint.X = p.X;
                activePoint.Y = p.Y;
                
                // Check if clicked on first point (to close shape)
                if (_isPreview && _newLayer.SubPaths[0].Points.Count > 2)
                {
                    var firstPoint = _newLayer.SubPaths[0].Points[0];
                    if (System.Math.Sqrt(System.Math.Pow(p.X - firstPoint.X, 2) + System.Math.Pow(p.Y - firstPoint.Y, 2)) < 10)
                    {
                        _newLayer.SubPaths[0].Points.RemoveAt(_newLayer.SubPaths[0].Points.Count - 1);
                        FinalizeDrawing(true);
                        _isPreview = false;
                        ToolState = ShapeToolState.None;
                        return;
                    }
                }
                // A close that was armed but not confirmed is discarded, so the next press starts
                // unarmed.
                _isPreview = false;
            }
            ToolState = ShapeToolState.AwaitingNextPoint;
        }
    }

    /// <summary>
    /// Only DraggingPoint and AwaitingNextPoint react; in None the mouse is ignored and ShowPreview
    /// keeps its last value.
    /// </summary>
    public override void MouseMove(Point point)
    {
        var p = SnapPoint(point);
        switch (ToolState)
        {
            case ShapeToolState.DraggingPoint:
                if (_newLayer != null && _newLayer.SubPaths[0].Points.Count > 0)
                {
                    // Update active point (last point in list) to be at mouse position
                    var activePoint = _newLayer.SubPaths[0].Points[_newLayer.SubPaths[0].Points.Count - 1];
                    activePoint.X = p.X;
                    activePoint.Y = p.Y;
                }
                break;
            case ShapeToolState.AwaitingNextPoint:
                if (_newLayer != null && _newLayer.SubPaths[0].Points.Count > 0)
                {
                    // Show preview of where next point would be created
                    PreviewX = p.X;
                    PreviewY = p.Y;
                    ShowPreview = true;
                }
                else
                {
                    ShowPreview = false;
                }
                break;
        }
    }

    /// <summary>
    /// Removes one point per call and leaves the state as it is while points remain. Once the last
    /// point is gone, the layer is removed, the atomic operation ends and the tool returns to None.
    /// </summary>
    public override void Cancel()
    {
        if (_newLayer != null && _newLayer.SubPaths[0].Points.Count > 0)
        {
            // Remove last placed point
            _newLayer.SubPaths[0].Points.RemoveAt(_newLayer.SubPaths[0].Points.Count - 1);
            
            // If no points remain, delete the layer and exit
            if (_newLayer.SubPaths[0].Points.Count == 0)
            {
                m_layout.Layers.Remove(_newLayer);
                m_layout.UndoContext.EndAtomicOperation();
                _newLayer = null;
                ToolState = ShapeToolState.None;
                IsActive = false;
                return;
            }
        }
    }

    /// <summary>
    /// A shape with two or more points is kept as an open shape; with fewer points the layer is
    /// removed and the atomic operation ended.
    /// </summary>
    protected override void OnDeselected()
    {
        if (_newLayer != null)
        {
            if (this._newLayer.SubPaths[0].Points.Count >= 2)
            {
                FinalizeDrawing(false);
            }
            else
            {
                m_layout.Layers.Remove(_newLayer);
                m_layout.UndoContext.EndAtomicOperation();
                _newLayer = null;
                ToolState = ShapeToolState.None;
                IsActive = false;
                ShowPreview = false;
                OnPropertyChanged(nameof(Points));
            }
        }
    }

    /// <summary>
    /// Finds the layout's view model for the new layer by its Model and sets IsClosed through its
    /// property collection. It then asks the layout to move the layer into the active group, and
    /// selects the layer if that returns false. All drawing state is reset at the end.
    /// </summary>
    private void FinalizeDrawing(bool isClosed)
    {
        if (_newLayer != null)
        {
            var lastAddedLayer = m_layout.Layers.FirstOrDefault(a => a.Model == _newLayer);
            if (lastAddedLayer is ShapeLayerViewModel shapeLayer)
            {
                // Set the IsClosed state based on whether the shape was closed
                if (shapeLayer.ActiveSubPath != null)
                {
                    shapeLayer.ActiveSubPath.Properties["IsClosed"].Value = isClosed;
                }
            }

            var added = m_layout.MoveNewLayerToActiveGroup(_newLayer);

            // Called after IsClosed is set and the group move is done, so both fall inside the
            // same atomic operation; the selection happens after it ends.
            m_layout.UndoContext.EndAtomicOperation();

            if (!added)
            {
                lastAddedLayer = m_layout.Layers.FirstOrDefault(a => a.Model == _newLayer);
                if (lastAddedLayer != null)
                {
                    lastAddedLayer.IsSelected = true;
                }
            }

            ToolState = ShapeToolState.None;
            IsActive = false;
            _newLayer = null;
            ShowPreview = false;
            OnPropertyChanged(nameof(Points));
        }
    }
}
