using Velmetix.Core.Undo;
using Velmetix.Core;

namespace App.Views;

/// <summary>
/// Star layer editor.
/// </summary>
internal sealed class StarLayerEditor : LayerEditor
{
    private DesignValueBinding fill;

    private DesignValueBinding stroke;

    private DesignValueBinding opacityMask;

    /// <summary>The fill.</summary>
    public DesignValueBinding Fill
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
    public DesignValueBinding Stroke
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
    public DesignValueBinding OpacityMask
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

    public StarLayerEditor(Cocktail.Model.Layers.StarLayer starLayer, IUndoContext undoContext, ViewModelBase layout) : base(starLayer, undoContext, layout)
    {
        Manipulator = new BoundsDragManipulator(this, ParentLayout)
        {
            TopProperty = base.Properties[ResourceStrings.Lookup(66532080)],
            LeftProperty = base.Properties[ResourceStrings.Lookup(66532094)],
            WidthProperty = base.Properties[ResourceStrings.Lookup(66527029)],
            HeightProperty = base.Properties[ResourceStrings.Lookup(66527009)],
            RotationProperty = base.Properties[ResourceStrings.Lookup(66532069)]
        };
        Fill = new DesignValueBinding(starLayer.Fill.DesignValue, undoContext, this);
        Stroke = new DesignValueBinding(starLayer.Stroke.DesignValue, undoContext, this);
        OpacityMask = new DesignValueBinding(starLayer.OpacityMask.DesignValue, undoContext, this);
    }

    public override void Release()
    {
        Fill.Release();
        Stroke.Release();
        OpacityMask.Release();
        Fill = null;
        Stroke = null;
        OpacityMask = null;
        base.Release();
    }
}
