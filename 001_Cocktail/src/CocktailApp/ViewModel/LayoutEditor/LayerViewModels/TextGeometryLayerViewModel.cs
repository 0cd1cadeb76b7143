/*
 * Edits a text geometry layer: a rectangle manipulator edits its Top, Left, Width, Height and
 * Rotation properties. The layer's background, stroke, fill and opacity-mask brushes are each
 * wrapped in a BrushHolderViewModel that shares the layer's undo context.
 */
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class TextGeometryLayerViewModel : LayerViewModel
{
    public TextGeometryLayerViewModel(TextGeometryLayer layer, IUndoContext undoContext, Velmetix.Core.ViewModelBase parent)
        : base(layer, undoContext, parent)
    {
        this.Manipulator = new RectangleManipulatorViewModel(this, this.ParentLayout)
        {
            TopProperty = Properties["Top"],
            LeftProperty = Properties["Left"],
            WidthProperty = Properties["Width"],
            HeightProperty = Properties["Height"],
            RotationProperty = Properties["Rotation"]
        };
        // Each wrapper is built from the brush's DesignValue at construction time.
        this.Background = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
        this.Stroke = new BrushHolderViewModel(layer.Stroke.DesignValue, undoContext, this);
        this.Fill = new BrushHolderViewModel(layer.Fill.DesignValue, undoContext, this);
        this.OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
    }

    /// <summary>
    /// All four brush wrappers are released first and then set to null, and only after that does
    /// the base class release, so the properties read null afterward.
    /// </summary>
    public override void Release()
    {
        this.Background.Release();
        this.Stroke.Release();
        this.Fill.Release();
        this.OpacityMask.Release();
        this.Background = null;
        this.Stroke = null;
        this.Fill = null;
        this.OpacityMask = null;
        base.Release();
    }

    public BrushHolderViewModel Background
    {
        get;
        set;
    }

    public BrushHolderViewModel Stroke
    {
        get;
        set;
    }

    public BrushHolderViewModel Fill
    {
        get;
        set;
    }

    public BrushHolderViewModel OpacityMask
    {
        get;
        set;
    }
}
