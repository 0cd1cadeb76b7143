/*
 * Edits an SVG layer's position, size and rotation through a rectangle manipulator bound to the
 * layer's Top, Left, Width, Height and Rotation properties. It also wraps the layer's opacity-mask
 * brush, and Release frees that wrapper before the base class is released.
 */
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class SvgLayerViewModel : LayerViewModel
{
    public SvgLayerViewModel(SvgLayer layer, IUndoContext undoContext, Velmetix.Core.ViewModelBase parent)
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
        this.OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
    }

    public BrushHolderViewModel OpacityMask
    {
        get;
        set;
    }

    public override void Release()
    {
        this.OpacityMask.Release();
        this.OpacityMask = null;
        base.Release();
    }
}
