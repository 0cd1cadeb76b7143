/*
 * View model for a shape layer. It mirrors the layer's subpaths as SubPathViewModels in an
 * undo-aware SyncedCollection and holds the fill, stroke and opacity-mask brush holders along with
 * a shape manipulator. One subpath is active at a time, and its points are exposed as Points for
 * editing. Index changes wrap around the subpath count, and each subpath edit raises change
 * notifications for ActiveSubPath and Points. Release tears down subpaths and brushes before the
 * base layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Velmetix.Core;
using Cocktail.Model.Layers;
using Velmetix.Core.Undo;
using Polygon = System.Windows.Shapes.Polygon;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Cocktail.ViewModel.LayoutEditor;

public class ShapeLayerViewModel : LayerViewModel
{
    /// <summary>
    /// Added to both X and Y of every copied point, so (5,5) becomes (15,15).
    /// </summary>
    private const double DuplicateOffset = 10d;

    private SyncedCollection<SubPathViewModel> subPaths;
    private int activeSubPathIndex;
    private BrushHolderViewModel fill;
    private BrushHolderViewModel stroke;
    private BrushHolderViewModel opacityMask;

    public ShapeLayerViewModel( ShapeLayer layer, IUndoContext undoContext, ViewModelBase parent ) : base( layer, undoContext, parent )
    {
        // The factory only maps ShapeSubPath models; any other item yields null, and ActiveSubPath
        // checks entries for null.
        subPaths = new SyncedCollection<SubPathViewModel>( layer.SubPaths, undoContext, m => m is ShapeSubPath sub ? new SubPathViewModel( sub, UndoContext ) : null );
        Manipulator = new ShapeManipulatorViewModel( this, ParentLayout );
        Fill = new BrushHolderViewModel( layer.Fill.DesignValue, undoContext, this );
        Stroke = new BrushHolderViewModel( layer.Stroke.DesignValue, undoContext, this );
        OpacityMask = new BrushHolderViewModel( layer.OpacityMask.DesignValue, undoContext, this );
    }

    public SyncedCollection<SubPathViewModel> SubPaths => subPaths;

    // The active subpath, or the first one holding points when the active one is empty.
    public SubPathViewModel ActiveSubPath
    {
        get
        {
            if( subPaths == null || subPaths.Count == 0 ) { return null; }
            // A stored index outside the list falls back to the first subpath.
            int index = activeSubPathIndex >= 0 && activeSubPathIndex < subPaths.Count ? activeSubPathIndex : 0;
            var cur = subPaths[ index ];
            if( cur != null && cur.Model?.Points.Count > 0 ) { return subPaths[ index ]; }
            // Current subpath has no points: fall forward to one that does.
            foreach( var sub in subPaths )
            {
                if( sub != null && sub.Model?.Points.Count > 0 ) { return sub; }
            }
            // No subpath has points, so the chosen one is returned even though it is empty.
            return subPaths[ index ];
        }
    }

    /// <summary>
    /// This can belong to a different subpath than activeSubPathIndex when that subpath is empty.
    /// </summary>
    public SyncedCollection<PointViewModel> Points => ActiveSubPath?.Points;

    public int SubPathCount => subPaths?.Count ?? 0;

    public int ActiveSubPathIndex
    {
        get => activeSubPathIndex;
        set
        {
            if( subPaths == null || subPaths.Count == 0 ) { return; }
            // Wraps any integer into [0, count): with 3 subpaths, -1 gives ((-1 % 3) + 3) % 3 = 2,
            // and 3 gives 0.
            int index = ( ( value % subPaths.Count ) + subPaths.Count ) % subPaths.Count;
            if( index != activeSubPathIndex )
            {
                activeSubPathIndex = index;
                OnPropertyChanged( nameof( ActiveSubPath ) );
                OnPropertyChanged( nameof( Points ) );
            }
        }
    }

    public void CycleActiveSubPath()
    {
        if( subPaths != null && subPaths.Count > 1 )
        {
            // The setter's wrap-around takes index 2 of 3 back to 0.
            ActiveSubPathIndex = activeSubPathIndex + 1;
        }
    }

    // Removes the active subpath; a shape always keeps at least one subpath.
    public void DeleteActiveSubPath()
    {
        if( subPaths == null || subPaths.Count <= 1 ) { return; }

        // An out-of-range index removes the last subpath instead.
        int index = activeSubPathIndex >= 0 && activeSubPathIndex < subPaths.Count ? activeSubPathIndex : subPaths.Count - 1;
        subPaths.RemoveAt( index );
        // Clamps the index after the last entry is removed: with 3 subpaths and index 2, the count
        // becomes 2 and the index becomes 1. Otherwise the index stays put and now names the
        // following subpath.
        if( activeSubPathIndex >= subPaths.Count )
        {
            // This writes the field directly, so the setter's notifications are skipped; the calls
            // below raise them instead.
            activeSubPathIndex = subPaths.Count - 1;
        }
        OnPropertyChanged( nameof( ActiveSubPath ) );
        OnPropertyChanged( nameof( Points ) );
    }

    // Copies the active subpath and adds it as a new subpath, offset a little so it
    // doesn't sit exactly on top of the original.
    public void DuplicateActiveSubPath()
    {
        var sub = ActiveSubPath?.Model;
        if( sub == null || subPaths == null ) { return; }

        var duplicate = new ShapeSubPath { IsClosed = sub.IsClosed };
        foreach( var point in sub.Points )
        {
            // Only X and Y get the offset; the In/Out values and Smooth are copied unchanged.
            duplicate.Points.Add( new ShapePoint
            {
                X = point.X + DuplicateOffset,
                Y = point.Y + DuplicateOffset,
                InX = point.InX,
                InY = point.InY,
                OutX = point.OutX,
                OutY = point.OutY,
                Smooth = point.Smooth
            } );
        }

        // The copy is appended at the end and activeSubPathIndex is left as is, so the original
        // stays active.
        subPaths.Add( duplicate );
        OnPropertyChanged( nameof( Points ) );
    }

    // Translates the shape so its bounding box's top-left corner sits at (0,0).
    // Shifts every point of every subpath by the same amount, so the shape's relative geometry is unchanged.
    public void NormalizePosition()
    {
        if( subPaths == null || subPaths.Count == 0 ) { return; }

        // The MaxValue sentinel survives only when no subpath has any points.
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        foreach( var sub in subPaths )
        {
            foreach( PointViewModel point in sub.Points )
            {
                double x = (double)point.Properties[ Cocktail.Model.Layers.ShapePointProperties.XProperty ].Value;
                double y = (double)point.Properties[ Cocktail.Model.Layers.ShapePointProperties.YProperty ].Value;
                if( x < minX ) { minX = x; }
                if( y < minY ) { minY = y; }
            }
        }

        // No shift needed if the shape is already anchored at the origin (or has no points to measure).
        if( minX == double.MaxValue || ( Math.Abs( minX ) < 0.000001 && Math.Abs( minY ) < 0.000001 ) ) { return; }

        // Opens an atomic operation only if none is already open, so a caller's open operation
        // absorbs this shift. The shift then undoes as a single step, and only an operation
        // started here is ended here.
        bool wasInAtomicOperation = UndoContext.InAtomicOperation;
        if( !wasInAtomicOperation ) { UndoContext.StartAtomicOperation(); }

        foreach( var sub in subPaths )
        {
            foreach( PointViewModel point in sub.Points )
            {
                // With minX 20 and minY -5, a point at (30,0) moves to (10,5).
                point.Properties[ Cocktail.Model.Layers.ShapePointProperties.XProperty ].Value = (double)point.Properties[ Cocktail.Model.Layers.ShapePointProperties.XProperty ].Value - minX;
                point.Properties[ Cocktail.Model.Layers.ShapePointProperties.YProperty ].Value = (double)point.Properties[ Cocktail.Model.Layers.ShapePointProperties.YProperty ].Value - minY;
            }
        }

        if( !wasInAtomicOperation ) { UndoContext.EndAtomicOperation(); }
    }

    public BrushHolderViewModel Fill
    {
        get => fill;
        set => fill = value;
    }

    public BrushHolderViewModel Stroke
    {
        get => stroke;
        set => stroke = value;
    }

    public BrushHolderViewModel OpacityMask
    {
        get => opacityMask;
        set => opacityMask = value;
    }

    public override void Release()
    {
        if( subPaths != null )
        {
            // Each subpath view model is released before the collection itself is released and
            // dropped.
            foreach( var sub in subPaths ) { sub.Release(); }
            subPaths.Release();
            subPaths = null;
        }
        Fill.Release();
        Stroke.Release();
        OpacityMask.Release();
        Fill = null;
        Stroke = null;
        OpacityMask = null;

        base.Release();
    }
}
