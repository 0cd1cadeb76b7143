/*
 * Wraps a star layer model for the layout editor. The constructor attaches a rectangle manipulator
 * bound to five of the layer's properties. It then creates one brush holder view model each for
 * the star's fill, stroke and opacity mask, built from their design values and sharing the layer's
 * undo context. Release tears the holders down before handing over to the base class.
 */
using Velmetix.Core.Undo;
using Velmetix.Core;
using App.Views;

namespace Cocktail.ViewModel.LayoutEditor;

/// <summary>
/// Star layer view model.
/// </summary>
public class StarLayerViewModel : LayerViewModel
{
    private BrushHolderViewModel fill;

    private BrushHolderViewModel stroke;

    private BrushHolderViewModel opacityMask;

    /// <summary>The fill.</summary>
    public BrushHolderViewModel Fill
    {
        get
        {
            return fill;
        }
        set
        {
            fill = value;
        }
    }

    /// <summary>The stroke.</summary>
    public BrushHolderViewModel Stroke
    {
        get
        {
            return stroke;
        }
        set
        {
            stroke = value;
        }
    }

    /// <summary>The opacity mask.</summary>
    public BrushHolderViewModel OpacityMask
    {
        get
        {
            return opacityMask;
        }
        set
        {
            opacityMask = value;
        }
    }

    public StarLayerViewModel(Cocktail.Model.Layers.StarLayer starLayer, IUndoContext undoContext, ViewModelBase layout) : base(starLayer, undoContext, layout)
    {
        // The five properties are read from base.Properties by looked-up keys, so the base
        // constructor must already have filled that collection with entries under those keys.
        Manipulator = new RectangleManipulatorViewModel(this, ParentLayout)
        {
            TopProperty = base.Properties[ResourceStrings.Lookup(66532080)],
            LeftProperty = base.Properties[ResourceStrings.Lookup(66532094)],
            WidthProperty = base.Properties[ResourceStrings.Lookup(66527029)],
            HeightProperty = base.Properties[ResourceStrings.Lookup(66527009)],
            RotationProperty = base.Properties[ResourceStrings.Lookup(66532069)]
        };
        // Each holder gets the same undo context as the layer and this view model as its owner.
        Fill = new BrushHolderViewModel(starLayer.Fill.DesignValue, undoContext, this);
        Stroke = new BrushHolderViewModel(starLayer.Stroke.DesignValue, undoContext, this);
        OpacityMask = new BrushHolderViewModel(starLayer.OpacityMask.DesignValue, undoContext, this);
    }

    public override void Release()
    {
        Fill.Release();
        Stroke.Release();
        OpacityMask.Release();
        // The holders are released before their references are cleared, because clearing first
        // would leave nothing to release; base.Release runs last.
        Fill = null;
        Stroke = null;
        OpacityMask = null;
        base.Release();
    }
}
